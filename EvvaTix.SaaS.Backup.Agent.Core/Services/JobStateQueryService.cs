/*
 * Read-only lookups over the job states stored in the local database, returning materialized lists
 * or a single record by id.
 */
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Shared.Models;

namespace EvvaTix.SaaS.Backup.Agent.Core.Services;

public class JobStateQueryService
{
    private readonly LocalDbContext _db;

    public JobStateQueryService(LocalDbContext db)
    {
        _db = db;
    }

    public List<JobState> GetAll()
    {
        return _db.JobStates.FindAll().ToList();
    }

    public List<JobState> GetRunning()
    {
        // Running jobs are listed with the most recently updated first.
        return _db.JobStates
            .Find(x => x.IsRunning)
            .OrderByDescending(x => x.UpdatedAtUtc)
            .ToList();
    }

    public JobState? Get(Guid jobId)
    {
        return _db.JobStates.FindById(jobId);
    }
}
