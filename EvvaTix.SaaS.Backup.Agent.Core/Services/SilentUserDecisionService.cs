/*
 * Answers the threat prompt without any UI: false when ransomware is flagged, and true otherwise,
 * completed synchronously.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Shared.Dtos;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services
{
    public class SilentUserDecisionService : IUserDecisionService
    {
        public Task<bool> ShowThreatDialogAsync(ThreatSummary summary)
        {
            if (summary.HasRansomware)
                return Task.FromResult(false);

            return Task.FromResult(true);
        }
    }
}
