/*
 * Sends a WhatsApp message to all requested phones through VatanNotificationClient, with
 * VatanSettings read at send time. It uses the file-sending call when FilePath is set and the
 * text-only call otherwise. Progress and errors are also written to the console. Completion
 * reports every phone as delivered; any exception reports every phone as failed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Notification.Engine.Clients;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Providers.Base;
using EvvaTix.SaaS.Notification.Engine.Abstractions;

namespace EvvaTix.SaaS.Notification.Engine.Providers.WhatsApp
{
    public class VatanWhatsAppProvider : NotificationProviderBase
    {
        private readonly VatanNotificationClient _client;
        private readonly INotificationSettingsProvider _settingsProvider;

        public override string Name => "VatanWhatsApp";

        public VatanWhatsAppProvider(
            VatanNotificationClient client,
            INotificationSettingsProvider settingsProvider)
        {
            _client = client;
            _settingsProvider = settingsProvider;
        }

        protected override async Task<NotificationResult> SendInternalAsync(
            NotificationRequest request,
            CancellationToken ct)
        {
            if (request.Phones == null || request.Phones.Count == 0)
            {
                return Fail("Phone list boş");
            }

            try
            {
                // Settings are looked up inside the try, so a throwing settings provider yields a
                // failed result like any send error.
                var settings =
                    _settingsProvider.GetSettings<VatanSettings>();

                if (settings == null)
                {
                    return Fail("VatanSettings bulunamadı");
                }

                Console.WriteLine("🚀 VatanWhatsAppProvider başladı");

                // The choice rests only on FilePath being non-blank; unlike SmtpEmailProvider,
                // this code does not check the file on disk, so a missing file's path is passed on
                // to the client.
                if (!string.IsNullOrWhiteSpace(request.FilePath))
                {
                    await _client.SendWhatsAppWithFileAsync(
                        request.Phones,
                        request.Message,
                        request.FilePath,
                        settings,
                        ct
                    );
                }
                else
                {
                    await _client.SendWhatsAppAsync(
                        request.Phones,
                        request.Message,
                        settings,
                        ct
                    );
                }

                return Success(request);
            }
            catch (Exception ex)
            {
                Console.WriteLine("❌ WhatsApp HATA: " + ex.Message);

                // The whole list is failed with no successes, making IsSuccess false so that the
                // retry policy runs the send again.
                return Partial(
                    Enumerable.Empty<string>(),
                    request.Phones,
                    null,
                    null,
                    ex.Message
                );
            }
        }
    }
}
