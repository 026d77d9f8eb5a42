/*
 * Result record for deleting a subscription, keeping the base drive keys, a subscription id that
 * may be null and a SubscriptionError.
 */
using System;

namespace WelbeRia.PowerSyncPro.Driver.Data.Subscriptions.Drive
{
    public record DeleteSubscriptionResponse : SubscriptionBase
    {
        public string? SubscriptionId { get; init; }

        public SubscriptionError Error { get; init; }

        public DeleteSubscriptionResponse(Guid directoryId, Guid userId, string driveId, string? subscriptionId, SubscriptionError error) : base(directoryId, userId, driveId)
        {
            SubscriptionId = subscriptionId;
            Error= error;
        }
    }
}
