/*
 * Maps JSON values read into object to plain CLR types instead of JsonElement: booleans, long or
 * double, DateTime or string, and byte arrays for arrays. Anything else becomes a cloned
 * JsonElement. Writing serializes by the value's runtime type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelbeRia.PowerSyncPro.Serialization;

public class ObjectToInferredTypesConverter : JsonConverter<object>
{
    public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.True:
                return true;
            case JsonTokenType.False:
                return false;
            case JsonTokenType.Number:
                // Whole numbers within long range become long, while a value such as 1.5 falls
                // through to double.
                if (reader.TryGetInt64(out var l))
                {
                    return l;
                }

                return reader.GetDouble();
            case JsonTokenType.String:
                // Strings in a format TryGetDateTime accepts become DateTime; all others stay
                // strings.
                if (reader.TryGetDateTime(out var date))
                {
                    return date;
                }

                return reader.GetString();
            case JsonTokenType.StartArray:
                // Arrays are read as lists of byte with default options, so only arrays of numbers
                // from 0 to 255, such as [1,2,255], succeed.
                return JsonSerializer.Deserialize<List<byte>>(ref reader).ToArray();
            default:
                // Clone lets the element outlive the reader's buffer; this branch covers JSON
                // objects.
                return JsonDocument.ParseValue(ref reader).RootElement.Clone();
        }
    }

    public override void Write(
        Utf8JsonWriter writer,
        object objectToWrite,
        JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, objectToWrite, objectToWrite.GetType(), options);
}
