/*
 * Errors from drive subscription handling; None, the zero value, means no error.
 */
namespace WelbeRia.PowerSyncPro.Driver.Data.Subscriptions.Drive;

public enum SubscriptionError
{
    None,
    SubscriptionDeletionFailed,
    SubscriptionCreationFailed,
    UnknownError
}
