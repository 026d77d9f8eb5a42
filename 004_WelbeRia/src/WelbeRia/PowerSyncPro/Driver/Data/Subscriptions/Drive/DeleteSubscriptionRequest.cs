/*
 * Request record naming one drive subscription by id, with a required non-nullable UTC expiry,
 * unlike the nullable expiry on the create records.
 */
using System;

namespace WelbeRia.PowerSyncPro.Driver.Data.Subscriptions.Drive
{
    public record DeleteSubscriptionRequest : SubscriptionBase
    {
        public string SubscriptionId { get; init; }

        public DateTime SubscriptionExpiryDateTimeUtc { get; init; }

        public DeleteSubscriptionRequest(Guid directoryId, Guid userId, string driveId, string subscriptionId, DateTime subscriptionExpiryDateTimeUtc) : base(directoryId, userId, driveId)
        {
            SubscriptionId = subscriptionId;
            SubscriptionExpiryDateTimeUtc = subscriptionExpiryDateTimeUtc;
        }
    }
}
