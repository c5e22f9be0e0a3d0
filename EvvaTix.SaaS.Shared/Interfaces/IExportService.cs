/*
 * Exports any typed sequence to Excel with a file name and title.
 */
namespace EvvaTix.SaaS.Shared.Interfaces;

public interface IExportService
{
    Task ExportToExcel<T>(IEnumerable<T> data, string fileName, string title);
}
