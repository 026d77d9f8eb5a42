/*
 * Abstracts an asynchronous delay of a given length with a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceDiscovery
{
    public interface IDelayer
    {
        Task DelayAsync(TimeSpan delay, CancellationToken cancellationToken);
    }
}
