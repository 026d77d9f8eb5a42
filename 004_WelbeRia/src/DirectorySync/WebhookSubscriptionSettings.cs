namespace DirectorySync
{
    /// <summary>
    /// With the defaults, a 28-day subscription reaches the 8-day renewal threshold 20 days after
    /// creation. Keep the threshold below the validity length, or a new subscription is already due
    /// for renewal.
    /// </summary>
    public class WebhookSubscriptionSettings
    {
        /// <summary>
        /// Gets or sets the client state for making requests from the webhook API
        /// </summary>
        public string ClientState { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the number of days before webhook expiration that renewals are triggered.  The default value is 8,
        /// which indicates that renewals are scheduled once the webhook has less than 8 days remaining until expiration.
        /// </summary>
        public int ExpirationThresholdInDays { get; set; } = 8;

        /// <summary>
        /// Gets or sets the number of days that a subscription remains valid.
        /// </summary>
        public int SubscriptionValidityLengthInDays { get; set; } = 28;

        /// <summary>
        /// Gets the configuration settings for the Azure Event Hub, including namespace and event hub name.
        /// </summary>
        public EventHubReference EventHub { get; set; } = new();

        /// <summary>
        /// Gets or sets the domain name of the tenant.
        /// </summary>
        public string TenantDomain { get; set; } = "sampletenant.example";
    }
}
