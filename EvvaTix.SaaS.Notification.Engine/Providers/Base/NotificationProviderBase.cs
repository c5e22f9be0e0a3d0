/*
 * Shared send pipeline for every channel provider. The public SendAsync checks the request, runs
 * the subclass's SendInternalAsync, and turns a null result or any exception into a failed result
 * stamped with the provider's Name. Subclasses supply only the transport and build their results
 * through the Success, Partial and Fail helpers, so results reaching the caller carry a provider
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Abstractions;

namespace EvvaTix.SaaS.Notification.Engine.Providers.Base
{
    /// <summary>
    /// Template Method + Strategy
    /// </summary>
    public abstract class NotificationProviderBase : INotificationProvider
    {
        public abstract string Name { get; }

        public async Task<NotificationResult> SendAsync(
            NotificationRequest request,
            CancellationToken ct = default(CancellationToken))
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Validate runs outside the try, so an empty message escapes as ArgumentException
            // instead of coming back as a failed result.
            Validate(request);

            try
            {
                var result = await SendInternalAsync(request, ct);

                if (result == null)
                {
                    return Fail("Provider null result döndü");
                }

                // Subclasses may name themselves in the result; only a missing name is filled in.
                if (result.Provider == null)
                {
                    result.Provider = Name;
                }

                return result;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported as a failure rather than rethrown, so RetryPolicy sees
                // an ordinary failed attempt and ends at its next cancellation-aware step.
                return Fail("Operation cancelled");
            }
            catch (Exception ex)
            {
                return Fail(ex.Message);
            }
        }

        // =========================
        // ABSTRACT
        // =========================
        protected abstract Task<NotificationResult> SendInternalAsync(
            NotificationRequest request,
            CancellationToken ct);

        // =========================
        // VALIDATION
        // =========================
        protected virtual void Validate(NotificationRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.Message))
            {
                throw new ArgumentException("Message boş olamaz");
            }
        }

        // =========================
        // RESULT HELPERS
        // =========================
        protected NotificationResult Success(NotificationRequest request)
        {
            // Reports every recipient as delivered. The result's lists are the request's own list
            // objects, not copies, so later changes to one show in the other.
            return new NotificationResult
            {
                IsSuccess = true,
                Provider = Name,
                SuccessfulNumbers = request.Phones ?? new List<string>(),
                SuccessfulEmails = request.Emails ?? new List<string>()
            };
        }

        protected NotificationResult Partial(
            IEnumerable<string> successNumbers,
            IEnumerable<string> failedNumbers,
            IEnumerable<string> successEmails = null,
            IEnumerable<string> failedEmails = null,
            string error = null)
        {
            // IsSuccess is true when at least one number or email succeeded, even if others
            // failed. With all success lists empty, as every provider here passes them, the result
            // is a failure and RetryPolicy tries again.
            return new NotificationResult
            {
                IsSuccess =
                    successNumbers.Any() ||
                    (successEmails != null && successEmails.Any()),

                Provider = Name,

                SuccessfulNumbers = successNumbers.ToList(),
                FailedNumbers = failedNumbers.ToList(),

                SuccessfulEmails = successEmails != null
                    ? successEmails.ToList()
                    : new List<string>(),

                FailedEmails = failedEmails != null
                    ? failedEmails.ToList()
                    : new List<string>(),

                Error = error
            };
        }

        protected NotificationResult Fail(string error)
        {
            return new NotificationResult
            {
                IsSuccess = false,
                Provider = Name,
                Error = error
            };
        }
    }
}
