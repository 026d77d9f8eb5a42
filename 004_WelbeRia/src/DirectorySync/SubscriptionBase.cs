namespace DirectorySync;

/// <summary>
/// Being a record, two subscriptions are equal when the directory, user and drive IDs all match.
/// </summary>
public record SubscriptionBase
{
  public SubscriptionBase(Guid directoryId, Guid userId, string driveId)
  {
    DirectoryId = directoryId;
    UserId = userId;
    DriveId = driveId;
  }

  public Guid DirectoryId { get; set; }

  /// <summary>
  ///   Gets the user ID associated with this subscription
  /// </summary>
  public Guid UserId { get; set; }

  public string DriveId { get; init; }
}
