/*
 * Sends email over SMTP with System.Net.Mail, opening one SmtpClient from SmtpSettings and sending
 * a separate HTML MailMessage to each recipient through it. The file at FilePath is attached to
 * every message when it exists on disk. Any failure stops the loop and reports every address as
 * failed, while finishing the loop reports every address as delivered.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Providers.Base;

namespace EvvaTix.SaaS.Notification.Engine.Providers.Email
{
    public class SmtpEmailProvider : NotificationProviderBase
    {
        private readonly INotificationSettingsProvider _settingsProvider;

        public override string Name => "SmtpEmail";

        public SmtpEmailProvider(
            INotificationSettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        protected override async Task<NotificationResult> SendInternalAsync(
            NotificationRequest request,
            CancellationToken ct)
        {
            if (request.Emails == null || request.Emails.Count == 0)
            {
                return Fail("Email list boş");
            }

            var settings = _settingsProvider.GetSettings<SmtpSettings>();
            if (settings == null)
            {
                return Fail("SMTP settings bulunamadı");
            }

            try
            {
                // One client serves the whole loop and is disposed after the last send or on the
                // first failure.
                using var client = new SmtpClient(settings.Host, settings.Port)
                {
                    Credentials = new NetworkCredential(settings.Username, settings.Password),
                    EnableSsl = settings.EnableSsl
                };

                foreach (var email in request.Emails)
                {
                    // A null Subject falls back to a fixed default. Each message is disposed at
                    // the end of its iteration, which also releases its attachment's file handle.
                    using var mail = new MailMessage
                    {
                        From = new MailAddress(settings.From),
                        Subject = request.Subject ?? "Notification",
                        Body = request.Message,
                        IsBodyHtml = true
                    };

                    mail.To.Add(email);

                    // A missing file is skipped silently rather than failing the send, so a
                    // message can go out without its attachment.
                    if (!string.IsNullOrWhiteSpace(request.FilePath) && System.IO.File.Exists(request.FilePath))
                    {
                        mail.Attachments.Add(new Attachment(request.FilePath));
                    }

                    await client.SendMailAsync(mail, ct);
                }

                return Success(request);
            }
            catch (Exception ex)
            {
                return Partial(
                    Enumerable.Empty<string>(),
                    Enumerable.Empty<string>(),
                    Enumerable.Empty<string>(),
                    request.Emails,
                    ex.Message);
            }
        }
    }

    // =========================
    // SETTINGS MODEL
    // =========================
    public class SmtpSettings
    {
        public string Host { get; set; }
        /// <summary>
        /// Port 587 and EnableSsl true apply whenever settings leave these values unset.
        /// </summary>
        public int Port { get; set; } = 587;
        public string Username { get; set; }
        public string Password { get; set; }
        public string From { get; set; }
        public bool EnableSsl { get; set; } = true;
    }
}
