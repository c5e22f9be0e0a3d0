/*
 * Sends email through the SendGrid HTTP API, posting one JSON mail request per recipient with the
 * request's message as an HTML body and the configured API key as a bearer token. Recipients are
 * sent in list order, and the first rejected or throwing request ends the loop; the result then
 * lists every address as failed. Completing the loop reports every address as delivered.
 * SendGridSettings, read from the settings provider at send time, supplies the key and sender
 * address.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Providers.Base;

namespace EvvaTix.SaaS.Notification.Engine.Providers.Email
{
    public class SendGridEmailProvider : NotificationProviderBase
    {
        private readonly HttpClient _http;
        private readonly INotificationSettingsProvider _settingsProvider;

        public override string Name => "SendGridEmail";

        public SendGridEmailProvider(
            HttpClient http,
            INotificationSettingsProvider settingsProvider)
        {
            _http = http;
            _settingsProvider = settingsProvider;
        }

        protected override async Task<NotificationResult> SendInternalAsync(
            NotificationRequest request,
            CancellationToken ct)
        {
            // Missing recipients or settings return a failure instead of throwing, and RetryPolicy
            // still retries that failure.
            if (request.Emails == null || request.Emails.Count == 0)
            {
                return Fail("Email list boş");
            }

            var settings = _settingsProvider.GetSettings<SendGridSettings>();
            if (settings == null)
            {
                return Fail("SendGrid settings bulunamadı");
            }

            try
            {
                foreach (var email in request.Emails)
                {
                    // Each recipient gets its own request with a single personalization, so
                    // addresses never see each other; a null Subject falls back to a fixed
                    // default.
                    var payload = new
                    {
                        personalizations = new[]
                        {
                            new
                            {
                                to = new[]
                                {
                                    new { email = email }
                                }
                            }
                        },
                        from = new { email = settings.From },
                        subject = request.Subject ?? "Notification",
                        content = new[]
                        {
                            new
                            {
                                type = "text/html",
                                value = request.Message
                            }
                        }
                    };

                    // A fresh message is built per recipient because an HttpRequestMessage cannot
                    // be sent twice; the using disposes it at the end of each iteration.
                    using var req = new HttpRequestMessage(
                        HttpMethod.Post,
                        "https://api.sendgrid.com/v3/mail/send");

                    req.Headers.Authorization =
                        new AuthenticationHeaderValue("Bearer", settings.ApiKey);

                    req.Content = new StringContent(
                        JsonSerializer.Serialize(payload),
                        Encoding.UTF8,
                        "application/json");

                    var response = await _http.SendAsync(req, ct);

                    if (!response.IsSuccessStatusCode)
                    {
                        // The response body becomes the result's Error text, so the service's
                        // stated reason is kept with the failure.
                        var error = await response.Content.ReadAsStringAsync(ct);

                        return Partial(
                            Enumerable.Empty<string>(),
                            Enumerable.Empty<string>(),
                            Enumerable.Empty<string>(),
                            request.Emails,
                            error);
                    }
                }

                return Success(request);
            }
            catch (Exception ex)
            {
                // Network failures and cancellation land here and are reported like a rejected
                // request, with all addresses failed.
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
    public class SendGridSettings
    {
        public string ApiKey { get; set; }
        public string From { get; set; }
    }
}
