/*
 * Keeps a sliding window of the most recent threat snapshots, shared across analysed files. It
 * judges the window as ransomware when high-entropy snapshots and suspicious-extension snapshots
 * both exceed set fractions of the window size. Register and IsRansomware lock the same object, so
 * calls from several threads see a consistent list.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

public class GlobalThreatMonitor
{
    private readonly DatabaseService _databaseService;

    private readonly AppSettings _settings;

    private readonly
        List<ThreatSnapshot> _snapshots =
            [];

    private readonly object _lock =
        new();

    public GlobalThreatMonitor(
        DatabaseService databaseService)
    {
        _databaseService =
            databaseService;

        // Settings are read once here, so the window size that both methods use stays fixed for
        // the life of this instance.
        _settings =
            _databaseService
                .GetSettings();
    }

    public void Register(
        ThreatSnapshot snapshot)
    {
        lock (_lock)
        {
            _snapshots.Add(snapshot);

            if (_snapshots.Count >
                _settings.MonitorWindowSize)
            {
                _snapshots.RemoveAt(0);
            }
        }
    }

    public bool IsRansomware()
    {
        lock (_lock)
        {
            // Example with a window of 30: it needs more than 15 snapshots above 7.5 and more than
            // 10 with suspicious extensions; with fewer than 10 snapshots the result is false.
            if (_snapshots.Count < 10)
                return false;

            var recent =
                _snapshots
                    .TakeLast(
                        _settings.MonitorWindowSize)
                    .ToList();

            var highEntropy =
                recent.Count(x =>
                    x.Entropy > 7.5);

            var extensionChanges =
                recent.Count(x =>
                    x.ExtensionSuspicious);

            return
                highEntropy >
                    _settings.MonitorWindowSize / 2 &&
                extensionChanges >
                    _settings.MonitorWindowSize / 3;
        }
    }
}
