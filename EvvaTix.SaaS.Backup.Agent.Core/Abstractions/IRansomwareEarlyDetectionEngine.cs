/*
 * Contract that analyzes one file by path and returns a detection result asynchronously.
 */
using EvvaTix.SaaS.Backup.Shared.Models;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions
{
    public interface IRansomwareEarlyDetectionEngine
    {
        Task<DetectionResult> AnalyzeAsync(string filePath);
    }
}
