using System.Text.Json;
using System.Text.Json.Serialization;

namespace DirectorySync;

/// <summary>
/// Converts byte[] to and from JSON.
/// </summary>
public class ByteArrayJsonConverter : JsonConverter<byte[]>
{
    private readonly JsonSerializerOptions _jsonSerializerOptions;

    /// <summary>
    /// Initializes a new instance of the <see cref="ByteArrayJsonConverter" /> class.
    /// </summary>
    /// <param name="jsonSerializerOptions">
    /// The json serializer options.
    /// </param>
    public ByteArrayJsonConverter(JsonSerializerOptions jsonSerializerOptions)
    {
        _jsonSerializerOptions = jsonSerializerOptions;
    }

    /// <inheritdoc />
    public override void Write(Utf8JsonWriter writer, byte[]? value, JsonSerializerOptions options)
    {
        // Passing IEnumerable<byte> makes the serializer write a JSON array of numbers, e.g.
        // [1,2,255], instead of the base64 string it uses for byte[]. The stored options are used,
        // not the ones passed in.
        JsonSerializer.Serialize(writer, value.AsEnumerable(), _jsonSerializerOptions);
    }

    /// <inheritdoc />
    public override byte[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Reads both the array form written above and a base64 string; a JSON null yields an empty
        // array, never null.
        switch (reader.TokenType)
        {
            case JsonTokenType.StartArray:
                // Each element must be 0 to 255, or deserializing to byte throws.
                return JsonSerializer.Deserialize<List<byte>>(ref reader, _jsonSerializerOptions)!.ToArray();
            case JsonTokenType.String:
                return reader.GetBytesFromBase64();
            case JsonTokenType.Null:
                return [];
            default:
                throw new JsonException();
        }
    }
}
