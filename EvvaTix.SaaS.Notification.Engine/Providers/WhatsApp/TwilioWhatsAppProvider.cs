/*
 * WhatsApp provider that makes no network call. Once phones are present, it writes a fixed line to
 * the console and reports every phone as delivered.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Providers.Base;

namespace EvvaTix.SaaS.Notification.Engine.Providers.WhatsApp
{
    public class TwilioWhatsAppProvider : NotificationProviderBase
    {
        public override string Name => "TwilioWhatsApp";

        public TwilioWhatsAppProvider()
        {
        }

        protected override async Task<NotificationResult> SendInternalAsync(
            NotificationRequest request,
            CancellationToken ct)
        {
            // An empty or null phone list yields a failed result instead of an exception.
            if (request.Phones == null || request.Phones.Count == 0)
            {
                return Fail("Phone list boş");
            }

            try
            {
                Console.WriteLine("Twilio WhatsApp gönderildi (mock)");

                await Task.CompletedTask;

                return Success(request);
            }
            catch (Exception ex)
            {
                // All phones go into the failed list, so IsSuccess is false and the orchestrator
                // may fall back to the next provider.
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
