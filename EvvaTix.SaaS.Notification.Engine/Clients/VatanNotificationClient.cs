/*
 * Sends SMS and WhatsApp messages to the Vatan service over HTTP. The three send methods build a
 * request body from VatanSettings: JSON for plain messages and multipart form data when a file is
 * attached. All three go through PostAsync, which throws when the reply is not a success status.
 */
using System.Net.Http;
using System.Net.Http.Json;
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Notification.Engine.Clients
{
    /// <summary>
    /// HTTP client of the Vatan messaging service. The service's address is the BaseAddress of the
    /// HttpClient handed in by whoever creates the client; an error answer is thrown.
    /// </summary>
    public class VatanNotificationClient
    {
        private readonly HttpClient _http;

        public VatanNotificationClient(HttpClient http)
        {
            _http = http;
        }

        public Task SendSmsAsync(List<string> phones, string message, VatanSettings settings, CancellationToken ct)
        {
            // Property names go out as written in the anonymous type. SmsApiKey falls back to
            // ApiKey only when it is null, so an empty SmsApiKey is sent as is, and phones is sent
            // as a JSON array.
            return PostAsync("api/sms/send", JsonContent.Create(new
            {
                apiKey = settings.SmsApiKey ?? settings.ApiKey,
                sender = settings.Sender,
                phones,
                message
            }), ct);
        }

        public Task SendWhatsAppAsync(List<string> phones, string message, VatanSettings settings, CancellationToken ct)
        {
            // WhatsApp uses the general ApiKey, never SmsApiKey.
            return PostAsync("api/whatsapp/send", JsonContent.Create(new
            {
                apiKey = settings.ApiKey,
                phone = settings.WhatsAppPhone,
                password = settings.WhatsAppPassword,
                regId = settings.WhatsAppRegId,
                phones,
                message
            }), ct);
        }

        public async Task SendWhatsAppWithFileAsync(List<string> phones, string message, string filePath, VatanSettings settings, CancellationToken ct)
        {
            // Unlike the JSON calls, phones go as one comma-joined string, e.g. two numbers become
            // "a,b", and null settings become empty strings. The whole file is read into memory
            // before the request starts.
            using var form = new MultipartFormDataContent
            {
                { new StringContent(settings.ApiKey ?? string.Empty), "apiKey" },
                { new StringContent(settings.WhatsAppPhone ?? string.Empty), "phone" },
                { new StringContent(settings.WhatsAppPassword ?? string.Empty), "password" },
                { new StringContent(settings.WhatsAppRegId ?? string.Empty), "regId" },
                { new StringContent(string.Join(",", phones)), "phones" },
                { new StringContent(message ?? string.Empty), "message" },
                { new ByteArrayContent(await File.ReadAllBytesAsync(filePath, ct)), "file", Path.GetFileName(filePath) }
            };

            await PostAsync("api/whatsapp/send-file", form, ct);
        }

        /// <summary>
        /// path is relative, so it resolves against the HttpClient's BaseAddress; if that base has
        /// no trailing slash, its last segment is replaced instead of extended.
        /// </summary>
        private async Task PostAsync(string path, HttpContent content, CancellationToken ct)
        {
            using var response = await _http.PostAsync(path, content, ct);

            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                // The numeric status code and the reply body become the exception message.
                throw new HttpRequestException($"Vatan servisi hata döndü ({(int)response.StatusCode}): {body}");
            }
        }
    }
}
