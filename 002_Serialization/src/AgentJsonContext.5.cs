namespace Serialization
{
    internal partial class AgentJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<AgentAcknowledgement> AgentLogEntryInfo
        {
            get => commandHeaderTypeInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<AgentAcknowledgement>)Options.GetTypeInfo(typeof(AgentAcknowledgement));
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreatePropertyInfos2(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = global::System.GC.AllocateUninitializedArray<global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo>(7);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Guid>> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Guid>>();
            info0.IsProperty = true;
            info0.IsPublic = true;
            info0.IsVirtual = false;
            info0.DeclaringType = typeof(AgentCommand);
            info0.Converter = null;
            info0.Getter = static obj => ((AgentCommand)obj).SourceAgentId;
            info0.Setter = static (obj, value) => ((AgentCommand)obj).SourceAgentId = value;
            info0.IgnoreCondition = default;
            info0.HasJsonInclude = false;
            info0.IsExtensionData = false;
            info0.NumberHandling = default;
            info0.PropertyName = "SourceAgentId";
            info0.JsonPropertyName = null;
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.Guid>>(options, info0);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Guid>> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.Guid>>();
            info1.IsProperty = true;
            info1.IsPublic = true;
            info1.IsVirtual = false;
            info1.DeclaringType = typeof(AgentCommand);
            info1.Converter = null;
            info1.Getter = static obj => ((AgentCommand)obj).TargetAgentId;
            info1.Setter = static (obj, value) => ((AgentCommand)obj).TargetAgentId = value;
            info1.IgnoreCondition = default;
            info1.HasJsonInclude = false;
            info1.IsExtensionData = false;
            info1.NumberHandling = default;
            info1.PropertyName = "TargetAgentId";
            info1.JsonPropertyName = null;
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.Guid>>(options, info1);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>();
            info2.IsProperty = true;
            info2.IsPublic = true;
            info2.IsVirtual = false;
            info2.DeclaringType = typeof(AgentCommand);
            info2.Converter = null;
            info2.Getter = static obj => ((AgentCommand)obj).Username;
            info2.Setter = static (obj, value) => ((AgentCommand)obj).Username = value;
            info2.IgnoreCondition = default;
            info2.HasJsonInclude = false;
            info2.IsExtensionData = false;
            info2.NumberHandling = default;
            info2.PropertyName = "Username";
            info2.JsonPropertyName = null;
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>();
            info3.IsProperty = true;
            info3.IsPublic = true;
            info3.IsVirtual = false;
            info3.DeclaringType = typeof(AgentCommand);
            info3.Converter = null;
            info3.Getter = static obj => ((AgentCommand)obj).CorrelationId;
            info3.Setter = static (obj, value) => ((AgentCommand)obj).CorrelationId = value;
            info3.IgnoreCondition = default;
            info3.HasJsonInclude = false;
            info3.IsExtensionData = false;
            info3.NumberHandling = default;
            info3.PropertyName = "CorrelationId";
            info3.JsonPropertyName = null;
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::WelbeRia.PowerSyncPro.Logging.LogEntryType> info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::WelbeRia.PowerSyncPro.Logging.LogEntryType>();
            info4.IsProperty = true;
            info4.IsPublic = true;
            info4.IsVirtual = false;
            info4.DeclaringType = typeof(AgentCommand);
            info4.Converter = null;
            info4.Getter = static obj => ((AgentCommand)obj).Type;
            info4.Setter = static (obj, value) => ((AgentCommand)obj).Type = value;
            info4.IgnoreCondition = default;
            info4.HasJsonInclude = false;
            info4.IsExtensionData = false;
            info4.NumberHandling = default;
            info4.PropertyName = "Type";
            info4.JsonPropertyName = null;
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::WelbeRia.PowerSyncPro.Logging.LogEntryType>(options, info4);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>();
            info5.IsProperty = true;
            info5.IsPublic = true;
            info5.IsVirtual = false;
            info5.DeclaringType = typeof(AgentCommand);
            info5.Converter = null;
            info5.Getter = static obj => ((AgentCommand)obj).Message;
            info5.Setter = static (obj, value) => ((AgentCommand)obj).Message = value;
            info5.IgnoreCondition = default;
            info5.HasJsonInclude = false;
            info5.IsExtensionData = false;
            info5.NumberHandling = default;
            info5.PropertyName = "Message";
            info5.JsonPropertyName = null;
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset> info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>();
            info6.IsProperty = true;
            info6.IsPublic = true;
            info6.IsVirtual = false;
            info6.DeclaringType = typeof(AgentCommand);
            info6.Converter = null;
            info6.Getter = static obj => ((AgentCommand)obj).Time;
            info6.Setter = static (obj, value) => ((AgentCommand)obj).Time = value;
            info6.IgnoreCondition = default;
            info6.HasJsonInclude = false;
            info6.IsExtensionData = false;
            info6.NumberHandling = default;
            info6.PropertyName = "Time";
            info6.JsonPropertyName = null;
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info6);

            return properties;
        }

        private void SerializeLogEntry(global::System.Text.Json.Utf8JsonWriter writer, AgentCommand value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(sourceAgentIdName);
            global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable<global::System.Guid>>(writer, value.SourceAgentId, NullableGuidInfo);
            writer.WritePropertyName(targetAgentIdName);
            global::System.Text.Json.JsonSerializer.Serialize<global::System.Nullable<global::System.Guid>>(writer, value.TargetAgentId, NullableGuidInfo);
            writer.WriteString(usernameName, value.Username);
            writer.WriteString(correlationIdName, value.CorrelationId);
            writer.WritePropertyName(typeName);
            global::System.Text.Json.JsonSerializer.Serialize<global::WelbeRia.PowerSyncPro.Logging.LogEntryType>(writer, value.Type, LogEntryTypeInfo);
            writer.WriteString(messageName, value.Message);
            writer.WriteString(timeName, value.Time);
            writer.WriteEndObject();
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<AgentAcknowledgement> CreateAgentLogEntryInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            var builder = new InfoBuilder();
            builder.options = options;
            global::System.Nullable<global::System.Text.Json.Serialization.JsonNumberHandling> numberHandling = default;

            if (!TryCreateValueInfo<AgentAcknowledgement>(builder.options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<AgentAcknowledgement> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<AgentAcknowledgement>
                {
                    ObjectCreator = () => new AgentAcknowledgement(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = builder.InitializeProperties,
                    ConstructorParameterMetadataInitializer = ParameterInfoFactoryHolder.ParameterFactory,
                    SerializeHandler = SerializeAgentIdentity
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<AgentAcknowledgement>(builder.options, objectInfo);
                NullableNumberHandlingResetter.ResetNullableNumberHandling(ref numberHandling);
                jsonTypeInfo.NumberHandling = numberHandling;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
