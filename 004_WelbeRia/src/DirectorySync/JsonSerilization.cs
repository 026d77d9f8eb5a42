/*
 * Builds two shared JsonSerializerOptions instances once, when the type is first used. Both accept
 * trailing commas and match property names regardless of case, and only the remote-agent options
 * get the extra converters. ObjectJsonConverter picks a concrete CLR value for JSON read into an
 * object-typed target, and writes values using their runtime type.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DirectorySync
{
    public static class SerializationConfig
    {
        private static JsonSerializerOptions RemoteAgentSerilizationOptionsInternal { get; set; }
        private static JsonSerializerOptions RegisterAgentSerilizationOptionsInternal { get; set; }

        static SerializationConfig()
        {
            RemoteAgentSerilizationOptions = new JsonSerializerOptions { AllowTrailingCommas = true, PropertyNameCaseInsensitive = true };
            RegisterAgentSerilizationOptions = new JsonSerializerOptions { AllowTrailingCommas = true, PropertyNameCaseInsensitive = true };
            // Converters are added inside the static constructor, before either options instance
            // can be handed out, because System.Text.Json stops allowing changes to an options
            // instance once it has been used.
            RemoteAgentSerilizationOptions.Converters.Add(new ByteArrayJsonConverter(RemoteAgentSerilizationOptions));
            RemoteAgentSerilizationOptions.Converters.Add(new ObjectJsonConverter());
        }

        public static JsonSerializerOptions RemoteAgentSerilizationOptions { get => RemoteAgentSerilizationOptionsInternal; private set => RemoteAgentSerilizationOptionsInternal = value; }
        public static JsonSerializerOptions RegisterAgentSerilizationOptions { get => RegisterAgentSerilizationOptionsInternal; private set => RegisterAgentSerilizationOptionsInternal = value; }
    }

    public class ObjectJsonConverter : JsonConverter<object>
    {
        /// <summary>
        /// Each token kind maps to one CLR type, so callers receive bool, long, double, DateTime,
        /// string, byte[] or JsonElement rather than a raw JsonElement for everything.
        /// </summary>
        public override object? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.True:
                    return true;
                case JsonTokenType.False:
                    return false;
                case JsonTokenType.Number:
                    // Integers such as 42 fit Int64 and come back as long, while 1.5 or 1e30 fail
                    // TryGetInt64 and fall through to double.
                    if (reader.TryGetInt64(out var l))
                    {
                        return l;
                    }
                    return reader.GetDouble();
                case JsonTokenType.String:
                    // Strings in a form TryGetDateTime accepts become DateTime, and any other text
                    // such as "hello" stays a string.
                    if (reader.TryGetDateTime(out var datetime))
                    {
                        return datetime;
                    }
                    return reader.GetString();
                case JsonTokenType.StartArray:
                    // Every array is read as a list of byte values and returned as byte[], using
                    // JsonSettings.Options rather than the options passed in.
                    return JsonSerializer.Deserialize<List<byte>>(ref reader, JsonSettings.Options)!.ToArray();
                default:
                    // Use JsonElement as fallback.
                    return JsonDocument.ParseValue(ref reader).RootElement.Clone();
            }
        }

        public override void Write(Utf8JsonWriter writer, object objectToWrite, JsonSerializerOptions options)
        {

            // Passing the runtime type serializes with the concrete type's contract instead of
            // going back through this object converter.
            JsonSerializer.Serialize(writer, objectToWrite, objectToWrite.GetType(), options);
        }
    }
}
