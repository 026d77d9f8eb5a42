#pragma warning disable

namespace Serialization
{
    using global::WelbeRia.PowerSyncPro.Agents;
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Concurrent;
    using global::System.Collections.Generic;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    internal partial class AgentJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::WelbeRia.PowerSyncPro.Agents.RegistrationStep> CreateRegistrationStepTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<global::WelbeRia.PowerSyncPro.Agents.RegistrationStep>(options, out JsonTypeInfo<global::WelbeRia.PowerSyncPro.Agents.RegistrationStep> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::WelbeRia.PowerSyncPro.Agents.RegistrationStep>(options, JsonMetadataServices.GetEnumConverter<global::WelbeRia.PowerSyncPro.Agents.RegistrationStep>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentStatus> CertificateTypeInfo
        {
            get => certificateTypeInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentStatus>)Options.GetTypeInfo(typeof(global::Serialization.AgentStatus));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentStatus> CreateCertificateTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<global::Serialization.AgentStatus>(options, out JsonTypeInfo<global::Serialization.AgentStatus> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Serialization.AgentStatus> objectInfo = new()
                {
                    ObjectCreator = () => new global::Serialization.AgentStatus(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CreateCertificatePropertyInfos(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = WriteCertificate
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateCertificatePropertyInfos(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[1];

            JsonPropertyInfoValues<byte[]> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Serialization.AgentStatus),
                Converter = null,
                Getter = static obj => ((global::Serialization.AgentStatus)obj).Certificate,
                Setter = static (obj, value) => ((global::Serialization.AgentStatus)obj).Certificate = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Certificate",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            return properties;
        }

        private void WriteCertificate(global::System.Text.Json.Utf8JsonWriter writer, global::Serialization.AgentStatus? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteBase64String(certificateName, value.Certificate);
            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentDetailsResponse> PayloadTypeInfo
        {
            get => payloadTypeInfo2 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentDetailsResponse>)Options.GetTypeInfo(typeof(global::Serialization.AgentDetailsResponse));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentDetailsResponse> CreatePayloadTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<global::Serialization.AgentDetailsResponse>(options, out JsonTypeInfo<global::Serialization.AgentDetailsResponse> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Serialization.AgentDetailsResponse> objectInfo = new()
                {
                    ObjectCreator = () => new global::Serialization.AgentDetailsResponse(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CreatePayloadPropertyInfos(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = WritePayload
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreatePayloadPropertyInfos(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];

            JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Serialization.AgentError>?> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Serialization.AgentDetailsResponse),
                Converter = null,
                Getter = static obj => ((global::Serialization.AgentDetailsResponse)obj).OtherAgentDetails,
                Setter = static (obj, value) => ((global::Serialization.AgentDetailsResponse)obj).OtherAgentDetails = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OtherAgentDetails",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            JsonPropertyInfoValues<global::System.Guid> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Serialization.AgentDetailsResponse),
                Converter = null,
                Getter = static obj => ((global::Serialization.AgentDetailsResponse)obj).AgentId,
                Setter = static (obj, value) => ((global::Serialization.AgentDetailsResponse)obj).AgentId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AgentId",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            return properties;
        }

        private void WritePayload(global::System.Text.Json.Utf8JsonWriter writer, global::Serialization.AgentDetailsResponse? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(otherAgentDetailsName);
            WriteRecordList(writer, value.OtherAgentDetails);

            writer.WriteString(agentIdName, value.AgentId);

            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentCommand> RegistrationInfoTypeInfo
        {
            get => registrationInfoTypeInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentCommand>)Options.GetTypeInfo(typeof(global::Serialization.AgentCommand));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Serialization.AgentCommand> CreateRegistrationInfoTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<global::Serialization.AgentCommand>(options, out JsonTypeInfo<global::Serialization.AgentCommand> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Serialization.AgentCommand> objectInfo = new()
                {
                    ObjectCreator = () => new global::Serialization.AgentCommand(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CreateRegistrationInfoPropertyInfos(options),
                    ConstructorParameterMetadataInitializer = null,
                    SerializeHandler = SerializeLogEntry
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
