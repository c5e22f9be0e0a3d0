/*
 * Counts file changes in a one-minute window and reports abnormal when more than 500 arrive within
 * it. The window resets only when IsAbnormal is called after the minute has passed, and that call
 * returns false.
 */
namespace EvvaTix.SaaS.Backup.Agent.Core.Security;

public class ChangeRateAnalyzer
{
    private int _fileChanges;

    private DateTime _windowStart =
        DateTime.UtcNow;

    public void RegisterChange()
    {
        _fileChanges++;
    }

    public bool IsAbnormal()
    {
        if ((DateTime.UtcNow - _windowStart)
            .TotalMinutes < 1)
        {
            return
                _fileChanges > 500;
        }

        _fileChanges = 0;

        _windowStart =
            DateTime.UtcNow;

        return false;
    }
}
