/*
 * Scores one file for signs of ransomware and returns a DetectionResult with a level, a score and
 * a reason. Settings come from the database on every call. The file is Safe without scoring when
 * detection is off, the file is absent or it is below the size floor. Otherwise configured weights
 * are added for a suspicious extension, high entropy and an abnormal change rate. Extreme entropy,
 * the shared monitor's global verdict and the stop threshold can each return Dangerous early.
 * Files that get past the extreme entropy check also add one change count and one snapshot to the
 * shared analyzers, so earlier calls shape later results.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Dtos;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

public class AdaptiveThreatEngine :
    IRansomwareEarlyDetectionEngine
{
    private readonly EntropyAnalyzer _entropy;
    private readonly ExtensionAnalyzer _extension;
    private readonly ChangeRateAnalyzer _changeRate;
    private readonly GlobalThreatMonitor _monitor;
    private readonly DatabaseService _databaseService;

    public AdaptiveThreatEngine(
        EntropyAnalyzer entropy,
        ExtensionAnalyzer extension,
        ChangeRateAnalyzer changeRate,
        GlobalThreatMonitor monitor,
        DatabaseService databaseService)
    {
        _entropy = entropy;
        _extension = extension;
        _changeRate = changeRate;
        _monitor = monitor;
        _databaseService = databaseService;
    }

    public async Task<DetectionResult>
        AnalyzeAsync(string filePath)
    {
        // Settings are read on every call, so changed thresholds and weights apply from the next
        // file on.
        var settings =
            _databaseService.GetSettings();

        var result =
            new DetectionResult();

        if (!settings.EnableRansomwareDetection)
        {
            result.Level =
                ThreatLevel.Safe;

            return result;
        }

        if (!File.Exists(filePath))
        {
            result.Level =
                ThreatLevel.Safe;

            return result;
        }

        var info =
            new FileInfo(filePath);

        // The floor is in kilobytes: with MinFileSizeForDetectionKb 4, files under 4096 bytes are
        // Safe without being read.
        if (info.Length <
            settings.MinFileSizeForDetectionKb * 1024)
        {
            result.Level =
                ThreatLevel.Safe;

            return result;
        }

        double score = 0;

        // EXTENSION
        if (_extension.IsSuspicious(filePath))
        {
            score +=
                settings.ExtensionWeight;

            result.ExtensionChangeDetected =
                true;
        }

        // ENTROPY
        double entropy =
            await _entropy
                .CalculateEntropyAsync(filePath);

        result.EntropyScore =
            entropy;

        // Extreme entropy returns before the change rate and the monitor are updated, so such
        // files add no change count or snapshot, and Score holds at most the extension weight.
        if (entropy >=
            settings.EntropyDangerThreshold)
        {
            result.Level =
                ThreatLevel.Dangerous;

            result.Reason =
                "Extreme entropy detected";

            result.Score = score;

            return result;
        }

        if (entropy >=
            settings.EntropyThreshold)
        {
            score +=
                settings.EntropyWeight;
        }

        // CHANGE RATE
        _changeRate.RegisterChange();

        if (_changeRate.IsAbnormal())
        {
            score +=
                settings.ChangeRateWeight;

            result.HighChangeRate =
                true;
        }

        // Capping keeps the score at or below 100: weights of 40, 40 and 40 give 120, which is
        // reported as 100.
        score =
            Math.Min(score, 100);

        // MONITOR
        _monitor.Register(
            new ThreatSnapshot
            {
                Timestamp = DateTime.UtcNow,
                Entropy = entropy,
                ExtensionSuspicious =
                    result.ExtensionChangeDetected,
                Changed =
                    result.ExtensionChangeDetected ||
                    entropy >=
                    settings.EntropyThreshold
            });

        // The global check runs before grading, so a pattern across the whole window marks this
        // file Dangerous even when its own score is low.
        if (_monitor.IsRansomware())
        {
            result.Level =
                ThreatLevel.Dangerous;

            result.Reason =
                "Global ransomware behavior detected";

            result.Score = score;

            return result;
        }

        // AUTO PANIC
        if (settings.EnableAutoPanic &&
            score >= settings.StopThreshold)
        {
            result.Level =
                ThreatLevel.Dangerous;

            result.Reason =
                "Auto panic triggered";

            result.Score = score;

            return result;
        }

        // Example with StopThreshold 70 and WarningThreshold 40: a score of 50 gives Warning, and
        // 30 gives Safe with no Reason set.
        if (score >=
            settings.StopThreshold)
        {
            result.Level =
                ThreatLevel.Dangerous;

            result.Reason =
                "High threat score detected";
        }
        else if (score >=
                 settings.WarningThreshold)
        {
            result.Level =
                ThreatLevel.Warning;

            result.Reason =
                "Medium threat score detected";
        }
        else
        {
            result.Level =
                ThreatLevel.Safe;
        }

        result.Score = score;

        return result;
    }
}
