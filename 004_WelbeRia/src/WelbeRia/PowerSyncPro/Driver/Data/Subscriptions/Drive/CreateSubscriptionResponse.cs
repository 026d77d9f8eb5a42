/*
 * Result record for a subscription request, carrying the base drive keys, the subscription id, an
 * optional UTC expiry and a SubscriptionError.
 */
using System;

namespace WelbeRia.PowerSyncPro.Driver.Data.Subscriptions.Drive
{
    public record CreateSubscriptionResponse : SubscriptionBase
    {
        public string SubscriptionId { get; init; }
        public DateTime? SubscriptionExpirationDateTimeUtc { get; init; }

        public SubscriptionError Error { get; init; }

        /// <summary>
        /// Every argument is required here, so callers pass a null expiry explicitly when none is
        /// known.
        /// </summary>
        public CreateSubscriptionResponse(Guid directoryId, Guid userId, string driveId, string subscriptionId, DateTime? subscriptionExpirationDateTimeUtc, SubscriptionError error) : base(directoryId, userId, driveId)
        {
            SubscriptionId = subscriptionId;
            SubscriptionExpirationDateTimeUtc = subscriptionExpirationDateTimeUtc;
            Error = error;
        }
    }
}
