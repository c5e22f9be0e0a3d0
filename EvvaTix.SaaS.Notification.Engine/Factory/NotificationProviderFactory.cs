/*
 * Builds the ordered list of providers to try for one channel. GetChain reads the configured
 * provider order from the settings provider and turns each NotificationProviderType into a
 * provider instance taken from the dependency injection container. The orchestrator walks the
 * resulting chain front to back, so the order in settings is the fallback order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using EvvaTix.SaaS.Notification.Engine.Abstractions;
using EvvaTix.SaaS.Notification.Engine.Enums;
using EvvaTix.SaaS.Notification.Engine.Models;
using EvvaTix.SaaS.Notification.Engine.Providers.Email;
using EvvaTix.SaaS.Notification.Engine.Providers.Sms;
using EvvaTix.SaaS.Notification.Engine.Providers.WhatsApp;

namespace EvvaTix.SaaS.Notification.Engine.Factory
{
    public class NotificationProviderFactory
    {
        private readonly IServiceProvider _sp;
        private readonly INotificationSettingsProvider _settingsProvider;

        public NotificationProviderFactory(
            IServiceProvider sp,
            INotificationSettingsProvider settingsProvider)
        {
            _sp = sp;
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// Returns an empty chain, not null, when settings give no order; NotificationOrchestrator
        /// treats an empty chain as an error. A type listed twice is resolved twice and so is tried
        /// twice, in its listed positions.
        /// </summary>
        public ProviderChain GetChain(NotificationChannel channel)
        {
            var order = _settingsProvider.GetProviderOrder(channel);

            if (order == null || order.Count == 0)
                return new ProviderChain();

            var providers = new List<INotificationProvider>();

            foreach (var type in order)
            {
                var provider = Resolve(type);

                if (provider != null)
                    providers.Add(provider);
            }

            return new ProviderChain
            {
                Providers = providers
            };
        }

        /// <summary>
        /// Maps each enum value to its concrete provider class. GetRequiredService throws when that
        /// class is not registered, and an unmapped value throws NotSupportedException; both escape
        /// GetChain, so a new provider needs both a case here and a container registration.
        /// </summary>
        private INotificationProvider Resolve(NotificationProviderType type)
        {
            switch (type)
            {
                case NotificationProviderType.VatanSms:
                    return _sp.GetRequiredService<VatanSmsProvider>();

                case NotificationProviderType.TwilioSms:
                    return _sp.GetRequiredService<TwilioSmsProvider>();

                case NotificationProviderType.VatanWhatsApp:
                    return _sp.GetRequiredService<VatanWhatsAppProvider>();

                case NotificationProviderType.TwilioWhatsApp:
                    return _sp.GetRequiredService<TwilioWhatsAppProvider>();

                case NotificationProviderType.SmtpEmail:
                    return _sp.GetRequiredService<SmtpEmailProvider>();

                case NotificationProviderType.SendGridEmail:
                    return _sp.GetRequiredService<SendGridEmailProvider>();

                default:
                    throw new NotSupportedException(
                        $"Provider tanımsız: {type}"
                    );
            }
        }
    }
}
