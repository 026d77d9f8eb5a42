/*
 * Builds two shared System.Text.Json option sets in a static constructor; both ignore
 * property-name case and accept trailing commas. Only the remote agent set gets converters. One
 * writes byte arrays as JSON number arrays and reads either base64 or number arrays. The other
 * infers CLR types for object values.
 */
using System.Text.Json;

namespace WelbeRia.PowerSyncPro.Serialization;

public class ByteArrayConverter : System.Text.Json.Serialization.JsonConverter<byte[]>
{
    private readonly JsonSerializerOptions _options;

    public ByteArrayConverter(JsonSerializerOptions options) => _options = options;

    /// <summary>
    /// Serializing the bytes as IEnumerable&lt;byte&gt; emits a number array such as [1,2,3]
    /// instead of the default base64 string.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, byte[] value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value.AsEnumerable(), _options);
        
    /// <summary>
    /// Any token other than a string, an array or null throws JsonException.
    /// </summary>
    public override byte[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.TokenType switch
    {
        JsonTokenType.String => reader.GetBytesFromBase64(),
        JsonTokenType.StartArray => JsonSerializer.Deserialize<List<byte>>(ref reader, _options).ToArray(),
        JsonTokenType.Null => null,
        _ => throw new JsonException()
    };
}

public static class DefaultJsonSerializerOptions
{
    public static JsonSerializerOptions RemoteAgentSerilizationOptions { get; private set; }
    public static JsonSerializerOptions RegisterAgentSerilizationOptions { get; private set; }

    static DefaultJsonSerializerOptions()
    {
        RegisterAgentSerilizationOptions = new JsonSerializerOptions
        {
            AllowTrailingCommas = true,
            PropertyNameCaseInsensitive = true
        };
        RemoteAgentSerilizationOptions = new JsonSerializerOptions
        {
            AllowTrailingCommas = true,
            PropertyNameCaseInsensitive = true
        };
        // The converter holds the same options it is added to, so nested reads and writes use
        // these settings; the nested type is IEnumerable<byte> or List<byte>, not byte[], so this
        // converter is not re-entered.
        RemoteAgentSerilizationOptions.Converters.Add(new ByteArrayConverter(RemoteAgentSerilizationOptions));
        RemoteAgentSerilizationOptions.Converters.Add(new ObjectToInferredTypesConverter());
    }
}
