/*
 * Sends a request through its channel's provider chain with fallback. Each provider is run through
 * the retry policy in chain order until one reports success; the per-provider results collected so
 * far are then merged by the aggregator, logged, and returned. Providers after the first success
 * are never called, so later entries act only as backups.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Factory;
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Notification.Engine.Orchestration
{
    public class NotificationOrchestrator :
        INotificationService,
        INotificationOrchestrator
    {
        private readonly INotificationSettingsProvider _settingsProvider;
        private readonly NotificationProviderFactory _factory;
        private readonly IRetryPolicy _retryPolicy;
        private readonly IResultAggregator _aggregator;
        private readonly INotificationLogger _logger;

        public NotificationOrchestrator(
            INotificationSettingsProvider settingsProvider,
            NotificationProviderFactory factory,
            IRetryPolicy retryPolicy,
            IResultAggregator aggregator,
            INotificationLogger logger)
        {
            _settingsProvider = settingsProvider;
            _factory = factory;
            _retryPolicy = retryPolicy;
            _aggregator = aggregator;
            _logger = logger;
        }

        public async Task<NotificationResult> SendAsync(
            NotificationRequest request,
            CancellationToken ct = default)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            var chain = _factory.GetChain(request.Channel);

            // No configured provider is thrown to the caller as an error rather than being merged
            // and logged as a failed result.
            if (chain == null || chain.Providers.Count == 0)
                throw new InvalidOperationException("Provider chain boş.");

            var results = new List<NotificationResult>();

            foreach (var provider in chain.Providers)
            {
                // Cancellation stops the fallback before the next provider; if it is already set
                // before the first one, results stays empty and the aggregator receives an empty
                // list.
                if (ct.IsCancellationRequested)
                    break;

                NotificationResult result;

                try
                {
                    result = await _retryPolicy.ExecuteAsync(
                        () => provider.SendAsync(request, ct),
                        ct);
                }
                catch (Exception ex)
                {
                    // Anything the retry policy throws, such as cancellation during its wait
                    // between attempts, becomes a failed result named after this provider, so the
                    // loop carries on to the cancellation check and the next provider.
                    result = new NotificationResult
                    {
                        IsSuccess = false,
                        Provider = provider.Name,
                        Error = ex.Message
                    };
                }

                results.Add(result);

                if (result.IsSuccess)
                    break;
            }

            var finalResult = _aggregator.Merge(results);

            await _logger.LogAsync(request, finalResult, ct);

            return finalResult;
        }
    }
}
