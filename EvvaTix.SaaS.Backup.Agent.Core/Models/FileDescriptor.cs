/*
 * Holds one file's full and relative paths, byte length and UTC last write time.
 */
namespace EvvaTix.SaaS.Backup.Agent.Core.Models;

public class FileDescriptor
{
    public string AbsolutePath { get; set; } = null!;
    public string RelativePath { get; set; } = null!; // FS'ye göre
    public long Length { get; set; }
    public DateTime LastWriteTimeUtc { get; set; }
}
