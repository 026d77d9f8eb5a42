using System;
using System.Collections.Concurrent;

namespace Serialization;

/// <summary>
/// A queue of string messages.
/// </summary>
public interface IMessageQueue
{
    /// <summary>
    /// Gets the queued messages.
    /// </summary>
    IProducerConsumerCollection<string> Queue { get; }

    /// <summary>
    /// Subscribes a handler for messages.
    /// </summary>
    /// <param name="handler">The message handler.</param>
    void Subscribe(Action<string> handler);

    /// <summary>
    /// Completes the queue.
    /// </summary>
    void Complete();

    /// <summary>
    /// Resets the queue.
    /// </summary>
    void Reset();
}
