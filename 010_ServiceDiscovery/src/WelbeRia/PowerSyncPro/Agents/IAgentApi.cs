/*
 * Declares the agent messaging contract: a raw post that returns the status code and hands back
 * the response body and reason phrase, plus typed sends whose requests must be agent payloads and
 * whose responses must be server payloads.
 */
using System.Net;
using System.Text.Json;
using WelbeRia.PowerSyncPro.Agents.Dtos;

namespace WelbeRia.PowerSyncPro.Agents;

public interface IAgentApi
{
    string Version { get; }
    string OSVersion { get; }
    HttpStatusCode PostMessage(string url, object content, out string responseContent, out string reasonPhrase, CancellationToken cancellationToken = default);
    /// <summary>
    /// The response type is nullable, so callers must handle a null result.
    /// </summary>
    TResponse? SendMessage<TResponse, TRequest>(string urlEndPoint, TRequest request, CancellationToken cancellationToken = default ) where TResponse : ServerPayload where TRequest : AgentPayload;
    bool SendMessageNoResponse<TRequest>(string urlEndPoint, TRequest request) where TRequest : AgentPayload;
    Task<bool> SendMessageNoResponseAsync<TRequest>(string urlEndPoint, TRequest request)
        where TRequest : AgentPayload;
}
