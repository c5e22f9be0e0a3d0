/*
 * SMS provider that makes no network call. Once phones are present, it writes a fixed line to the
 * console and reports every phone as delivered, so it succeeds whenever phones are given unless
 * the console write throws.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Providers.Base;

namespace EvvaTix.SaaS.Notification.Engine.Providers.Sms
{
    public class TwilioSmsProvider : NotificationProviderBase
    {
        public override string Name => "TwilioSms";

        public TwilioSmsProvider()
        {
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
                Console.WriteLine("Twilio SMS gönderildi (mock)");

                await Task.CompletedTask;

                return Success(request);
            }
            catch (Exception ex)
            {
                // Reports all phones as failed with no successes, so IsSuccess is false;
                // RetryPolicy tries again and the chain may fall back.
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
