using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Infrastructure;
using EvvaTix.SaaS.Backup.Infrastructure.Minio;
using EvvaTix.SaaS.Backup.Shared.Enums;
using EvvaTix.SaaS.Backup.Shared.Models;
using Microsoft.Extensions.DependencyInjection;

namespace EvvaTix.SaaS.Backup.Tests.Engine;

/// <summary>
/// The agent's services as AddChronoBackupAgent joins them, over a LiteDB file in a temp folder and
/// the moto S3 that tests/services.sh starts; each instance has its own tenant, so its own chunks.
/// </summary>
sealed class Agent
{
    public readonly string Dir = Directory.CreateTempSubdirectory("chrono-engine").FullName;
    public readonly AppSettings Settings = new() { TenantId = Guid.NewGuid().ToString("N"), TenantIdentifier = "acme", DeviceId = "dev1", DeviceFriendlyName = "pc" };
    readonly ServiceProvider _services;

    /// <summary>A variable that tests/run.sh exports.</summary>
    public static string Env(string name) => Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException($"{name} is unset: run tests/run.sh");

    /// <param name="add">Further services on top of AddChronoBackupAgent, such as a program's own.</param>
    public Agent(bool detectRansomware = false, Action<IServiceCollection>? add = null)
    {
        Settings.EnableRansomwareDetection = detectRansomware;
        var s3 = Env("S3_URL");
        var services = new ServiceCollection().AddChronoBackupAgent();
        add?.Invoke(services);
        _services = services
            .AddSingleton(_ => new LocalDbContext(Path.Combine(Dir, "agent.db")))
            .AddSingleton(_ => new MinioUploader("test", "test", s3, Environment.GetEnvironmentVariable("S3_BUCKET") ?? "chrono-test"))
            .BuildServiceProvider();
        Get<DatabaseService>().SaveSettings(Settings);
    }

    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    public async Task<HashSet<string>> StoredChunks(string backupType) =>
        (await Get<IChunkStorage>().ListChunksAsync(Settings.TenantId, "", Settings.DeviceId, "", backupType)).ToHashSet();

    /// <summary>A folder under Dir holding the given files (relative path, content).</summary>
    public string Folder(string name, params (string Path, string Text)[] files)
    {
        var root = Path.Combine(Dir, name);
        foreach (var (path, text) in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path))!);
            File.WriteAllText(Path.Combine(root, path), text);
        }
        return root;
    }

    public DocumentJob FileSet(string name, params string[] sources)
    {
        var job = new DocumentJob { Id = Guid.NewGuid(), JobName = name, SourcePaths = sources.ToList(), BackupTargetType = BackupTargetType.Cloud };
        Get<DatabaseService>().SaveDocumentJob(job);
        return job;
    }
}
