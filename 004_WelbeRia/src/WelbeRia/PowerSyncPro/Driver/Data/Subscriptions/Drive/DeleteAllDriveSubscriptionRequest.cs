/*
 * Adds no members, so it carries only the base ids, though record equality still tells it apart
 * from a plain SubscriptionBase.
 */
using System;

namespace WelbeRia.PowerSyncPro.Driver.Data.Subscriptions.Drive
{
    public record DeleteAllDriveSubscriptionRequest : SubscriptionBase
    {
        public DeleteAllDriveSubscriptionRequest(Guid directoryId, Guid userId, string driveId) : base(directoryId, userId,driveId)
        {
        }
    }
}
