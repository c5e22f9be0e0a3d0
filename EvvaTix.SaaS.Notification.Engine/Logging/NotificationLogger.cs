/*
 * Writes one log entry per notification attempt. It serializes the channel, phones, emails,
 * subject, a shortened message and the result's fields into a single JSON string. It then logs
 * that string at Information level when the result succeeded and at Error level otherwise. All
 * work runs synchronously, so the returned task is already complete.
 */
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Models;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace EvvaTix.SaaS.Notification.Engine.Logging;

public class NotificationLogger : INotificationLogger
{
    private readonly ILogger<NotificationLogger> _logger;

    public NotificationLogger(ILogger<NotificationLogger> logger)
    {
        _logger = logger;
    }

    public Task LogAsync(
        NotificationRequest request,
        NotificationResult result,
        CancellationToken ct = default)
    {
        // Only the message body is shortened; the recipient and result lists are serialized in
        // full.
        var payload = JsonSerializer.Serialize(new
        {
            Channel = request.Channel.ToString(),
            request.Phones,
            request.Emails,
            request.Subject,
            Message = Truncate(request.Message, 200),
            result = new
            {
                result.IsSuccess,
                result.Provider,
                result.Error,
                result.SuccessfulNumbers,
                result.FailedNumbers,
                result.SuccessfulEmails,
                result.FailedEmails
            }
        });
        if (result.IsSuccess)
        {
            _logger.LogInformation(
                "Notification Success: {Payload}",
                payload
            );
        }
        else
        {
            _logger.LogError(
                "Notification Failed: {Payload}",
                payload
            );
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Null, empty or whitespace-only input returns an empty string. For example, a 250-character
    /// message becomes its first 200 characters plus "...", which is 203 characters.
    /// </summary>
    private static string Truncate(string value, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        return value.Length <= maxLength
            ? value
            : value.Substring(0, maxLength) + "...";
    }
}
