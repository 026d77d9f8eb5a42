/*
 * Contract for calls to a remote API at BaseUrl: raw requests, typed JSON posts, and checks for
 * whether an entry exists, in both blocking and Task forms.
 */
namespace ServiceDiscovery
{
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Diagnostics.CodeAnalysis;

    public interface IApiClient
    {
        string BaseUrl { get; }

        [ExcludeFromCodeCoverage]
        string AuthToken { get; }
        /// <summary>
        /// The status code is the return value, while the response text and the error text come
        /// back through out parameters.
        /// </summary>
        HttpStatusCode SendRequest(string endpoint, object body, out string response, out string error, CancellationToken cancellationToken = default);
        /// <summary>
        /// TResponse cannot be inferred from the arguments, so callers must supply both type
        /// arguments explicitly.
        /// </summary>
        TResponse PostJson<TResponse, TRequest>(string path, TRequest request, CancellationToken cancellationToken = default) where TResponse : IApiResponse where TRequest : IApiRequest;
        bool ContainsEntry<TRequest>(string path, TRequest request) where TRequest : IApiRequest;
        /// <summary>
        /// Task form of ContainsEntry; like ContainsEntry, it takes no cancellation token.
        /// </summary>
        Task<bool> ContainsEntryAsync<TRequest>(string path, TRequest request) where TRequest : IApiRequest;
    }
}
