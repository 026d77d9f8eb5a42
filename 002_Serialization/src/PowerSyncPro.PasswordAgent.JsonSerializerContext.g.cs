#nullable enable
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8601 // Possible null reference assignment
#pragma warning disable CS8602 // Dereference of a possibly null reference
#pragma warning disable CS8604 // Possible null reference argument

namespace Serialization
{
    using System;
    using System.Buffers;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Converters;
    using System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// JsonSerializerContext optimized for JSON generation at compile-time.
    /// </summary>
    internal partial class AgentJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// The singleton instance for <see cref="global::System.Collections.Generic.IEnumerable{Byte}"/>.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.IEnumerable<byte>> ByteEnumerableInfo
        {
            get => byteEnumerableInfo ??= ((JsonTypeInfo<global::System.Collections.Generic.IEnumerable<byte>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IEnumerable<byte>)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IEnumerable<byte>> CreateByteEnumerableInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<global::System.Collections.Generic.IEnumerable<byte>>(options, out JsonTypeInfo<global::System.Collections.Generic.IEnumerable<byte>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IEnumerable<byte>>
                {
                    ObjectCreator = null,
                    SerializeHandler = SerializeByteEnumerable
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IEnumerable<byte>, byte>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }


            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void SerializeByteEnumerable(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IEnumerable<byte>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();


            foreach (byte element in value)
            {
                writer.WriteNumberValue((int)element);
            }

            writer.WriteEndArray();
        }


        /// <summary>
        /// The singleton instance for <see cref="global::System.Collections.Generic.List{Byte}"/>.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<byte>> ByteListInfo
        {
            get => byteListInfo ??= ((JsonTypeInfo<global::System.Collections.Generic.List<byte>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<byte>)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<byte>> CreateByteListInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<global::System.Collections.Generic.List<byte>>(options, out JsonTypeInfo<global::System.Collections.Generic.List<byte>> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<byte>>
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<byte>(),
                    SerializeHandler = SerializeByteList
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<byte>, byte>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }


            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void SerializeByteList(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<byte>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Count; i++)
            {
                byte element = value[i];
                writer.WriteNumberValue((int)element);
            }

            writer.WriteEndArray();
        }


        /// <summary>
        /// The singleton instance for <see cref="WelbeRia.PowerSyncPro.Logging.LogEntryType"/>.
        /// </summary>
        public JsonTypeInfo<WelbeRia.PowerSyncPro.Logging.LogEntryType> LogEntryTypeInfo
        {
            get => logEntryTypeInfo ??= ((JsonTypeInfo<WelbeRia.PowerSyncPro.Logging.LogEntryType>)Options.GetTypeInfo(typeof(WelbeRia.PowerSyncPro.Logging.LogEntryType)));
        }

        private JsonTypeInfo<WelbeRia.PowerSyncPro.Logging.LogEntryType> CreateLogEntryTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<WelbeRia.PowerSyncPro.Logging.LogEntryType>(options, out JsonTypeInfo<WelbeRia.PowerSyncPro.Logging.LogEntryType> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<WelbeRia.PowerSyncPro.Logging.LogEntryType>(options, JsonMetadataServices.GetEnumConverter<WelbeRia.PowerSyncPro.Logging.LogEntryType>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }


        /// <summary>
        /// The singleton instance for <see cref="global::System.Collections.Generic.List{AgentError}"/>.
        /// </summary>
        public JsonTypeInfo<global::System.Collections.Generic.List<AgentError>> AgentIdentityListInfo
        {
            get => agentIdentityListInfo ??= ((JsonTypeInfo<global::System.Collections.Generic.List<AgentError>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<AgentError>)));
        }

        private void SerializeAgentIdentity(Utf8JsonWriter writer, AgentAcknowledgement value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteString(thumbprintName, value.Thumbprint);
            writer.WriteString(computerNameName, value.ComputerName);
            writer.WriteString(domainName, value.Domain);
            writer.WriteString(commandCorrelationIdName, value.CommandCorrelationId);
            writer.WritePropertyName(agentTypeName);
            JsonSerializer.Serialize(writer, value.AgentType, AgentTypeInfo2);
            writer.WriteEndObject();
        }


        private static JsonPropertyInfo[] CreateAgentIdentityProperties(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[5];

            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AgentAcknowledgement),
                Converter = null,
                Getter = static obj => ((AgentAcknowledgement)obj).Thumbprint,
                Setter = static (obj, value) => ((AgentAcknowledgement)obj).Thumbprint = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Thumbprint",
                JsonPropertyName = null,
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AgentAcknowledgement),
                Converter = null,
                Getter = static obj => ((AgentAcknowledgement)obj).ComputerName,
                Setter = static (obj, value) => ((AgentAcknowledgement)obj).ComputerName = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ComputerName",
                JsonPropertyName = null,
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AgentAcknowledgement),
                Converter = null,
                Getter = static obj => ((AgentAcknowledgement)obj).Domain,
                Setter = static (obj, value) => ((AgentAcknowledgement)obj).Domain = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Domain",
                JsonPropertyName = null,
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AgentAcknowledgement),
                Converter = null,
                Getter = static obj => ((AgentAcknowledgement)obj).CommandCorrelationId,
                Setter = static (obj, value) => ((AgentAcknowledgement)obj).CommandCorrelationId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CommandCorrelationId",
                JsonPropertyName = null,
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new JsonPropertyInfoValues<WelbeRia.PowerSyncPro.Agents.AgentType?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AgentAcknowledgement),
                Converter = null,
                Getter = static obj => ((AgentAcknowledgement)obj).AgentType,
                Setter = static (obj, value) => ((AgentAcknowledgement)obj).AgentType = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AgentType",
                JsonPropertyName = null,
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            return properties;
        }
    }
}
#pragma warning restore CS0162 // Unreachable code
#pragma warning restore CS0219 // Variable assigned but never used
#pragma warning restore CS8601 // Possible null reference assignment
#pragma warning restore CS8602 // Dereference of a possibly null reference
#pragma warning restore CS8604 // Possible null reference argument
