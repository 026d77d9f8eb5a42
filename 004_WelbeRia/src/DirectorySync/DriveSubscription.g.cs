using System;

namespace DirectorySync;

public record CreateSubscriptionResponse : SubscriptionBase
{
  public CreateSubscriptionResponse(Guid requestId, Guid correlationId, string source, string subscriptionId, DateTime? subscriptionExpirationDateTimeUtc, SubscriptionError error)
    : base(requestId, correlationId, source)
  {
    SubscriptionId = subscriptionId;
    SubscriptionExpirationDateTimeUtc = subscriptionExpirationDateTimeUtc;
    Error = error;
  }

  /// <summary>
  ///SubscriptionId  succesfully created subscription id.
  /// </summary>
  public string SubscriptionId { get; init; }

  /// <summary>
  ///SubscriptionExpirationDateTimeUtc Date time when subscription will expire in UTC.
  /// </summary>
  public DateTime? SubscriptionExpirationDateTimeUtc { get; init; }

  public SubscriptionError Error { get; init; }
}

public record DeleteAllDriveSubscriptionRequest : SubscriptionBase
{
  public DeleteAllDriveSubscriptionRequest(Guid requestId, Guid correlationId, string source)
    : base(requestId, correlationId, source)
  {
  }
}

public record DeleteSubscriptionRequest : SubscriptionBase
{
  public DeleteSubscriptionRequest(Guid requestId, Guid correlationId, string source, string subscriptionId, DateTime subscriptionExpiryDateTimeUtc)
    : base(requestId, correlationId, source)
  {
    SubscriptionId = subscriptionId;
    SubscriptionExpiryDateTimeUtc = subscriptionExpiryDateTimeUtc;
  }

  /// <summary>
  ///SubscriptionId unique id of subscription which needs to be deleted.
  /// </summary>
  public string SubscriptionId { get; init; }

  /// <summary>
  ///SubscriptionExpiryDateTimeUtc Expiration time stamp in utc.
  /// </summary>
  public DateTime SubscriptionExpiryDateTimeUtc { get; init; }
}

public record DeleteSubscriptionResponse : SubscriptionBase
{
  public DeleteSubscriptionResponse(Guid requestId, Guid correlationId, string source, string subscriptionId, SubscriptionError error)
    : base(requestId, correlationId, source)
  {
    SubscriptionId = subscriptionId;
    Error = error;
  }

  /// <summary>
  ///SubscriptionId returns predefined unique subscription id of this delete request.
  /// </summary>
  public string SubscriptionId { get; init; }

  public SubscriptionError Error { get; init; }
}
