namespace EvvaTix.SaaS.Notification.Engine.Models
{
    /// <summary>
    /// Shared by the Vatan text and chat-app providers; the client reads the fields it needs.
    /// </summary>
    public class VatanSettings
    {
        public string ApiKey { get; set; }
        /// <summary>The text channel's own key; where it is null the shared ApiKey serves.</summary>
        public string SmsApiKey { get; set; }
        public string Sender { get; set; }
        public string WhatsAppPhone { get; set; }
        public string WhatsAppPassword { get; set; }
        public string WhatsAppRegId { get; set; }
    }
}
