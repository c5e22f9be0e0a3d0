/*
 * Sends one SMS text to all requested phones in a single call to VatanNotificationClient, passing
 * the VatanSettings read from the settings provider at send time. If the call completes, every
 * phone is reported as delivered; if it throws, every phone is reported as failed with the
 * exception message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Notification.Engine.Clients;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Providers.Base;
using EvvaTix.SaaS.Notification.Engine.Abstractions;

namespace EvvaTix.SaaS.Notification.Engine.Providers.Sms
{
    public class VatanSmsProvider : NotificationProviderBase
    {
        private readonly VatanNotificationClient _client;
        private readonly INotificationSettingsProvider _settingsProvider;

        public override string Name => "VatanSms";

        public VatanSmsProvider(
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
                // Settings are read inside the try, so an exception from the settings provider
                // also becomes a failed result rather than escaping.
                var settings =
                    _settingsProvider.GetSettings<VatanSettings>();

                if (settings == null)
                {
                    return Fail("VatanSettings bulunamadı");
                }

                await _client.SendSmsAsync(
                    request.Phones,
                    request.Message,
                    settings,
                    ct
                );

                return Success(request);
            }
            catch (Exception ex)
            {
                // No per-number outcome is available, so one failure marks the whole list as
                // failed and makes IsSuccess false.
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
