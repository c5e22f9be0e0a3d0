/*
 * Contract that shows a threat summary dialog and returns a boolean decision.
 */
using EvvaTix.SaaS.Backup.Shared.Dtos;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.Core.Abstractions;

public interface IUserDecisionService
{
    Task<bool> ShowThreatDialogAsync(ThreatSummary summary);
}
