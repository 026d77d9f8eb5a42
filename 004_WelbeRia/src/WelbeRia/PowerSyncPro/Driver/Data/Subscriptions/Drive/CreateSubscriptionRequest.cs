/*
 * Request record adding an optional existing subscription id, an optional UTC expiry and a tenant
 * Guid to the directory, user and drive ids from SubscriptionBase.
 */
using System;

namespace WelbeRia.PowerSyncPro.Driver.Data.Subscriptions.Drive
{
    public record CreateSubscriptionRequest : SubscriptionBase
    {
        public string? ExistingSubscriptionId { get; init; }

        public DateTime? SubscriptionExpirationDateTimeUtc { get; init; }

        public Guid PspTenantId { get; init; }

        /// <summary>
        /// Both optional arguments default to null; record equality and with-copies include these
        /// fields alongside the base ones.
        /// </summary>
        public CreateSubscriptionRequest(Guid directoryId, Guid userId , string driveId, Guid pspTenantId, string? existingSubscriptionId = null, DateTime? subscriptionExpirationDateTimeUtc = null) : base(directoryId, userId, driveId)
        {
            ExistingSubscriptionId = existingSubscriptionId;
            SubscriptionExpirationDateTimeUtc = subscriptionExpirationDateTimeUtc;
            PspTenantId = pspTenantId;
        }
    }
}
