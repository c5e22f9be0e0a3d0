/*
 * Runs one send action repeatedly until it returns a successful result, waiting an exponentially
 * growing delay between attempts. Exhausted attempts become a single failed result that joins
 * every collected error message. With the defaults, up to four calls are made, with waits of 500,
 * 1000 and 2000 ms between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Models;

namespace EvvaTix.SaaS.Notification.Engine.Policies
{
    public class RetryPolicy : IRetryPolicy
    {
        private readonly int _maxRetryCount;
        private readonly int _initialDelayMs;

        public RetryPolicy(int maxRetryCount = 3, int initialDelayMs = 500)
        {
            _maxRetryCount = maxRetryCount;
            _initialDelayMs = initialDelayMs;
        }

        public async Task<NotificationResult> ExecuteAsync(
            Func<Task<NotificationResult>> action,
            CancellationToken ct = default)
        {
            var errors = new List<string>();
            int attempt = 0;

            // maxRetryCount counts retries, not calls: attempt runs from 0 to maxRetryCount
            // inclusive, so 3 allows 4 calls and 0 allows exactly one.
            while (attempt <= _maxRetryCount)
            {
                if (ct.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    var result = await action();

                    if (result != null && result.IsSuccess)
                    {
                        return result;
                    }

                    // A null result, or a failed one without Error, adds nothing to errors, so the
                    // final message can list fewer entries than there were attempts.
                    if (result?.Error != null)
                    {
                        errors.Add(result.Error);
                    }
                }
                catch (Exception ex)
                {
                    errors.Add(ex.Message);
                }

                // son deneme ise dur
                if (attempt == _maxRetryCount)
                {
                    break;
                }

                await Task.Delay(CalculateDelay(attempt), ct);
                attempt++;
            }

            return new NotificationResult
            {
                IsSuccess = false,
                Error = "Retry başarısız: " + string.Join(" | ", errors)
            };
        }

        private int CalculateDelay(int attempt)
        {
            // Delay doubles per attempt: attempt 2 with 500 ms gives 500 * 2^2 = 2000 ms.
            return _initialDelayMs * (int)Math.Pow(2, attempt);
        }
    }
}
