/*
 * Base record holding the directory, user and drive ids that the derived subscription records
 * share.
 */
using System;

namespace WelbeRia.PowerSyncPro.Driver.Data.Subscriptions.Drive
{
    public record SubscriptionBase
    {
        /// <summary>
        /// DirectoryId and UserId have setters, unlike the init-only DriveId, so they can change
        /// after construction and alter record equality and hashing.
        /// </summary>
        public Guid DirectoryId { get; set; }
        public Guid UserId { get; set; }

        public string DriveId { get; init; }
        public SubscriptionBase(Guid directoryId, Guid userId, string driveId)
        {
            DirectoryId = directoryId;
            UserId = userId;
            DriveId = driveId;
        }
    }
}
