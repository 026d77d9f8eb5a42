/*
 * Holds gRPC settings: a nullable maximum receive size that defaults to 4 × 1024 × 1024 =
 * 4,194,304 bytes, and detailed errors, which default to off.
 */
using Microsoft.Extensions.Configuration;

namespace WelbeRia.PowerSyncPro;

#nullable enable
public class GrpcOptions
{
    public int? MaxReceiveMessageSize { get; set; } = 4 * 1024 * 1024;
    public bool EnableDetailedErrors { get; set; } = false;
}
