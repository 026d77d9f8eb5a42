/*
 * Subscription error codes: None is 0, then failures valued 1, 2 and 3.
 */
namespace DirectorySync {
    public enum SubscriptionError {
        None = 0,
        SubscriptionDeletionFailed,
        SubscriptionCreationFailed,
        UnknownError = 3
    }
}
