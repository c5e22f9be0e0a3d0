/*
 * Integration tests of the notification engine, which build the orchestrator with its providers,
 * factory, retry policy, aggregator and logger in a new container for each send. Settings supplies
 * the provider order and each provider's settings; Send hands one request to INotificationService.
 * Delivery is checked outside the engine. HTTP calls are looked up as lines in the JSON-lines file
 * at VATAN_RECORD, and mail as files in the maildir's new folder. The tests cover WhatsApp with a
 * file, multi-number SMS, falling back after a rejection, an empty phone list and SMTP email.
 */
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Clients;
using EvvaTix.SaaS.Notification.Engine.Enums;
using EvvaTix.SaaS.Notification.Engine.Factory;
using EvvaTix.SaaS.Notification.Engine.Logging;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Orchestration;
using EvvaTix.SaaS.Notification.Engine.Policies;
using EvvaTix.SaaS.Notification.Engine.Providers.Email;
using EvvaTix.SaaS.Notification.Engine.Providers.Sms;
using EvvaTix.SaaS.Notification.Engine.Providers.WhatsApp;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace EvvaTix.SaaS.Backup.Tests.Notification;

// Needs the Vatan stand-in (stubs/saas_standin.py) and the SMTP stand-in that tests/run.sh starts.
public class NotificationEngineTests
{
    /// <summary>
    /// Unlike Agent.Env, a missing variable falls back to a default instead of throwing.
    /// </summary>
    static string Env(string name, string def) => Environment.GetEnvironmentVariable(name) ?? def;
    static readonly string VatanRecord = Env("VATAN_RECORD", "/tmp/chrono-vatan.jsonl");

    class Settings : INotificationSettingsProvider
    {
        /// <summary>
        /// Empty unless a test sets it; GetProviderOrder returns the same order for every channel.
        /// </summary>
        public NotificationProviderType[] Order = { };
        public VatanSettings Vatan = new() { ApiKey = "test-key", Sender = "CHRONO" };
        public SmtpSettings Smtp = new() { Host = "127.0.0.1", Port = int.Parse(Env("SMTP_PORT", "2525")), EnableSsl = false, From = "backup@chrono.test" };
        public IReadOnlyList<NotificationProviderType> GetProviderOrder(NotificationChannel channel) => Order;
        /// <summary>
        /// Returns Vatan when T is VatanSettings and Smtp when T is SmtpSettings; any other T gets
        /// null.
        /// </summary>
        public T GetSettings<T>() where T : class => Vatan as T ?? Smtp as T;
    }

    static Task<NotificationResult> Send(Settings settings, NotificationRequest request) =>
        new ServiceCollection()
            .AddSingleton<INotificationSettingsProvider>(settings)
            .AddSingleton(new VatanNotificationClient(new HttpClient { BaseAddress = new Uri(Env("VATAN_URL", "http://127.0.0.1:5070/")) }))
            .AddTransient<VatanSmsProvider>().AddTransient<TwilioSmsProvider>()
            .AddTransient<VatanWhatsAppProvider>().AddTransient<TwilioWhatsAppProvider>()
            .AddTransient<SmtpEmailProvider>()
            .AddSingleton<NotificationProviderFactory>()
            .AddSingleton<IRetryPolicy>(new RetryPolicy(1, 10))
            .AddSingleton<IResultAggregator, ResultAggregator>()
            .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>))
            .AddSingleton<INotificationLogger, NotificationLogger>()
            .AddSingleton<INotificationService, NotificationOrchestrator>()
            .BuildServiceProvider().GetRequiredService<INotificationService>().SendAsync(request);

    /// <summary>
    /// Yields nothing when the record file is absent, so the Empty checks also hold before anything
    /// was ever sent.
    /// </summary>
    static IEnumerable<string> Recorded(string message) =>
        File.Exists(VatanRecord) ? File.ReadLines(VatanRecord).Where(l => l.Contains(message)) : Enumerable.Empty<string>();

    [Fact]
    public async Task WhatsAppReportWithFileArrivesAtVatan()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "rapor");
        // A new GUID makes the message unique, so Assert.Single finds exactly this send's record
        // line.
        var message = "*GÖREV:* " + Guid.NewGuid();
        var result = await Send(new Settings { Order = new[] { NotificationProviderType.VatanWhatsApp } },
            new NotificationRequest { Channel = NotificationChannel.WhatsApp, Phones = { "905551112233" }, Message = message, FilePath = file });

        Assert.True(result.IsSuccess, result.Error);
        Assert.Equal("VatanWhatsApp", result.Provider);
        var line = Assert.Single(Recorded(message));
        // The record line names the WhatsApp file call, the attached file's name and the phone
        // number.
        Assert.Contains("\"whatsapp-file\"", line);
        Assert.Contains(Path.GetFileName(file), line);
        Assert.Contains("905551112233", line);
    }

    [Fact]
    public async Task SmsArrivesAtVatan()
    {
        var message = "sms " + Guid.NewGuid();
        var result = await Send(new Settings { Order = new[] { NotificationProviderType.VatanSms } },
            new NotificationRequest { Channel = NotificationChannel.Sms, Phones = { "905551112233", "905554445566" }, Message = message });

        Assert.True(result.IsSuccess, result.Error);
        // Both numbers must be reported delivered, in request order.
        Assert.Equal(new[] { "905551112233", "905554445566" }, result.SuccessfulNumbers);
        var line = Assert.Single(Recorded(message));
        Assert.Contains("\"sms\"", line);
        Assert.Contains("905554445566", line);
    }

    [Fact]
    public async Task RejectedFirstProviderFallsBackToNext()
    {
        var message = "fallback " + Guid.NewGuid();
        var settings = new Settings { Order = new[] { NotificationProviderType.VatanWhatsApp, NotificationProviderType.TwilioWhatsApp } };
        // A blank API key makes the first provider rejected. The result is still a success from
        // the next provider in Order, with the first one's 401 kept in Error.
        settings.Vatan.ApiKey = " ";
        var result = await Send(settings, new NotificationRequest { Channel = NotificationChannel.WhatsApp, Phones = { "905551112233" }, Message = message });

        Assert.True(result.IsSuccess);
        Assert.Equal("TwilioWhatsApp", result.Provider);
        Assert.Contains("401", result.Error);
        // The rejected call left no line in the record.
        Assert.Empty(Recorded(message));
    }

    [Fact]
    public async Task EmptyPhoneListFailsWithoutSend()
    {
        var message = "empty " + Guid.NewGuid();
        var result = await Send(new Settings { Order = new[] { NotificationProviderType.VatanSms } },
            new NotificationRequest { Channel = NotificationChannel.Sms, Message = message });

        // The request fails before any provider call, so nothing is recorded.
        Assert.False(result.IsSuccess);
        Assert.Contains("Phone list boş", result.Error);
        Assert.Empty(Recorded(message));
    }

    [Fact]
    public async Task EmailArrivesAtSmtpServer()
    {
        var subject = "Yedek raporu " + Guid.NewGuid();
        var result = await Send(new Settings { Order = new[] { NotificationProviderType.SmtpEmail } },
            new NotificationRequest { Channel = NotificationChannel.Email, Emails = { "ops@chrono.test" }, Subject = subject, Message = "<b>tamam</b>" });

        Assert.True(result.IsSuccess, result.Error);
        Assert.Equal(new[] { "ops@chrono.test" }, result.SuccessfulEmails);
        // Mail lands as files in the maildir's new folder; a match needs both the subject and the
        // recipient in one file.
        var mails = Directory.GetFiles(Path.Combine(Env("SMTP_MAILDIR", "/tmp/chrono-maildir"), "new")).Select(File.ReadAllText);
        Assert.Contains(mails, m => m.Contains(subject) && m.Contains("ops@chrono.test"));
    }
}
