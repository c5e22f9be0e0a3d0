using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Engine;
using EvvaTix.SaaS.Backup.Agent.Core.Engine.Managers;
using EvvaTix.SaaS.Backup.Agent.Core.Persistence;
using EvvaTix.SaaS.Backup.Agent.Core.Runtime;
using EvvaTix.SaaS.Backup.Agent.Core.Security;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Brokers.FileSystem;
using EvvaTix.SaaS.Backup.Infrastructure.Factories;
using EvvaTix.SaaS.Backup.Infrastructure.Minio;
using EvvaTix.SaaS.Backup.Infrastructure.Notificaiton.Mappers;
using EvvaTix.SaaS.Backup.Infrastructure.Services;
using EvvaTix.SaaS.Backup.Infrastructure.SystemTools;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Clients;
using EvvaTix.SaaS.Notification.Engine.Factory;
using EvvaTix.SaaS.Notification.Engine.Logging;
using EvvaTix.SaaS.Notification.Engine.Orchestration;
using EvvaTix.SaaS.Notification.Engine.Policies;
using EvvaTix.SaaS.Notification.Engine.Providers.Email;
using EvvaTix.SaaS.Notification.Engine.Providers.Sms;
using EvvaTix.SaaS.Notification.Engine.Providers.WhatsApp;
using Microsoft.Extensions.DependencyInjection;

namespace EvvaTix.SaaS.Backup.Infrastructure;

public static class AgentServiceCollectionExtensions
{
    /// <summary>
    /// The agent's services, from the local database down to the chunk storage, the database brokers
    /// and the notification engine. One instance of each is shared, so every screen sees the same
    /// runtime state; the classes taking an HttpClient get theirs from the client factory.
    /// </summary>
    public static IServiceCollection AddChronoBackupAgent(this IServiceCollection services)
    {
        services.AddLogging();

        services.AddSingleton(_ => new LocalDbContext());
        services.AddSingleton<DatabaseService>();

        // The chunk storage's uploader is built from the stored settings, and built again when
        // registration stores another endpoint, keys or bucket (the tenant); the storage asks for it
        // at each call. A device that is not registered yet has no endpoint, and the S3 client
        // cannot be built without one, so the loopback address stands in: the window opens, and
        // transfers fail until registration has stored the real endpoint.
        Tuple<string, MinioUploader>? built = null;
        services.AddTransient(sp =>
        {
            var settings = sp.GetRequiredService<DatabaseService>().GetSettings();
            var endpoint = string.IsNullOrEmpty(settings.CloudEndpoint) ? "http://127.0.0.1" : settings.CloudEndpoint;
            var key = string.Join('|', endpoint, settings.CloudAccessKey, settings.CloudSecretKey, settings.TenantIdentifier);
            var current = built;
            if (current?.Item1 != key)
                built = current = Tuple.Create(key, new MinioUploader(settings.CloudAccessKey, settings.CloudSecretKey, endpoint, settings.TenantIdentifier));
            return current.Item2;
        });
        services.AddSingleton<IChunkStorage>(sp => new MinioChunkStorage(() => sp.GetRequiredService<MinioUploader>()));

        services.AddSingleton<Chunker>();
        services.AddSingleton<ITransferEngine, TransferEngine>();
        services.AddSingleton<ChunkReferenceManager>();
        services.AddSingleton<IChunkGarbageCollector, ChunkGarbageCollector>();
        services.AddSingleton<IRetentionService, RetentionService>();
        services.AddSingleton<IExternalToolResolver, ExternalToolResolver>();
        services.AddSingleton<IProcessRunner, ProcessRunner>();
        services.AddSingleton<IBackupSourceFactory, BackupSourceFactory>();
        services.AddSingleton<IDatabaseDiscoveryFactory, DatabaseDiscoveryFactory>();

        services.AddSingleton<EntropyAnalyzer>();
        services.AddSingleton<ExtensionAnalyzer>();
        services.AddSingleton<ChangeRateAnalyzer>();
        services.AddSingleton<GlobalThreatMonitor>();
        services.AddSingleton<IRansomwareEarlyDetectionEngine, AdaptiveThreatEngine>();
        services.AddSingleton<IUserDecisionService, SilentUserDecisionService>();

        services.AddSingleton<IFileSystemProvider, FileSystemProvider>();
        services.AddSingleton<IFileVersionRepository, FileVersionRepository>();
        services.AddSingleton<FileBackupEngine>();
        services.AddSingleton<FileSnapshotEngine>();
        services.AddSingleton<FileRetentionEngine>();
        services.AddSingleton<IBackupFileManager, BackupFileManager>();
        services.AddSingleton<JobHistoryService>();
        services.AddSingleton<IBackupDatabaseManager, BackupDatabaseManager>();

        services.AddSingleton<BackupOrchestrator>();
        services.AddSingleton<BackupRuntime>();
        services.AddSingleton<BackupExecutionService>();
        services.AddSingleton<JobStateManager>();
        services.AddSingleton<JobStateQueryService>();
        services.AddSingleton<JobExecutionCoordinator>();
        services.AddSingleton<JobRetryService>();
        services.AddSingleton<BackupQueryService>();
        services.AddSingleton<BackupVersionService>();
        services.AddSingleton<StorageExplorerFileService>();
        services.AddSingleton<StorageExplorerDatabaseService>();
        services.AddSingleton<IPdfService, PdfService>();
        services.AddSingleton<IPassedJobService, PassedJobService>();

        services.AddHttpClient<IAgentIdentityService, AgentIdentityService>();
        services.AddHttpClient<INotificationPublisher, NotificationPublisher>();

        // Notification engine: the factory resolves the providers by their concrete types.
        services.AddSingleton<ISettingsMapper, SmtpSettingsMapper>();
        services.AddSingleton<ISettingsMapper, VatanSettingsMapper>();
        services.AddSingleton<INotificationSettingsProvider, AgentNotificationSettingsProvider>();
        services.AddSingleton<IRetryPolicy, RetryPolicy>();
        services.AddSingleton<IResultAggregator, ResultAggregator>();
        services.AddSingleton<INotificationLogger, NotificationLogger>();
        services.AddSingleton<NotificationProviderFactory>();
        services.AddSingleton<INotificationService, NotificationOrchestrator>();
        // The Vatan messaging service's address is the VATAN_URL setting of the environment.
        services.AddHttpClient<VatanNotificationClient>(http =>
            http.BaseAddress = new Uri(Environment.GetEnvironmentVariable("VATAN_URL") ?? "http://127.0.0.1:5070/"));
        services.AddHttpClient<SendGridEmailProvider>();
        services.AddTransient<VatanSmsProvider>();
        services.AddTransient<VatanWhatsAppProvider>();
        services.AddTransient<SmtpEmailProvider>();
        services.AddTransient<TwilioSmsProvider>();
        services.AddTransient<TwilioWhatsAppProvider>();

        return services;
    }
}
