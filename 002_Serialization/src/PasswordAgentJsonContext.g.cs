#pragma warning disable CS8765

namespace Serialization
{
    internal partial class AgentJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
#pragma warning disable CA1861 // Avoid constant arrays as arguments
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentHeartbeat> AgentConfigTypeInfo
        {
            get => agentConfigTypeInfo ?? (agentConfigTypeInfo =(global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentHeartbeat>)Options.GetTypeInfo(typeof(global::Serialization.AgentHeartbeat)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentHeartbeat> CreateAgentConfigTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentHeartbeat> jsonTypeInfo;
            if (!TryCreateValueInfo<global::Serialization.AgentHeartbeat>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Serialization.AgentHeartbeat> objectInfo = new()
                {
                    ObjectCreator = static () => new global::Serialization.AgentHeartbeat(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CreateAgentConfigProperties(options),
                    ConstructorParameterMetadataInitializer = global::Serialization.ParameterInfoFactoryHolder.ParameterFactory,
                    SerializeHandler = WriteRegistrationInfo
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Serialization.AgentHeartbeat>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentError> CreateAgentRecordTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentError> jsonTypeInfo;
            if (!TryCreateValueInfo<global::Serialization.AgentError>(options, out jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Serialization.AgentError> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Serialization.AgentError((global::System.Guid)args[0], (byte[])args[1]),
                    PropertyMetadataInitializer = _ => CreateAgentRecordProperties(options),
                    ConstructorParameterMetadataInitializer = CreateAgentRecordConstructorParameters,
                    SerializeHandler = SerializeAgentRecord
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Serialization.AgentError>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateAgentRecordProperties(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = global::Serialization.PropertyInfoArrayFactory.CreatePropertyInfoArray(2);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Guid> agentIdInfo = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Serialization.AgentError),
                Converter = null,
                Getter = static obj => ((global::Serialization.AgentError)obj).AgentId,
                Setter = null,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AgentId",
                JsonPropertyName = global::Serialization.StringHolder.Text
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Guid>(options, agentIdInfo);
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<byte[]> publicKeyInfo = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Serialization.AgentError),
                Converter = null,
                Getter = static obj => ((global::Serialization.AgentError)obj).PublicKey,
                Setter = null,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "PublicKey",
                JsonPropertyName = global::Serialization.StringHolder.Text
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<byte[]>(options, publicKeyInfo);
            return properties;
        }

        private void SerializeAgentRecord(global::System.Text.Json.Utf8JsonWriter writer, global::Serialization.AgentError value)
        {
            if ((object)value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(agentIdName, value.AgentId);
            writer.WriteBase64String(publicKeyName, value.PublicKey);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CreateAgentRecordConstructorParameters()
        {
            global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] parameters = global::Serialization.ParameterInfoValuesArrayFactory.CreateParameterInfoValuesArray(2);

            parameters[0] = new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "agentId",
                ParameterType = typeof(global::System.Guid),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = default(global::System.Guid)
            };

            parameters[1] = new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues()
            {
                Name = "publicKey",
                ParameterType = typeof(byte[]),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = global::Serialization.SentinelValues.Value
            };

            return parameters;
        }
    }
}
