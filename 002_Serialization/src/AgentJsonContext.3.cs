using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Serialization;

internal partial class AgentJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    private static JsonPropertyInfo[] CreatePropertyInfos3(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] obj = new JsonPropertyInfo[3]
        {
            JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<System.Collections.Generic.List<AgentConfiguration>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AgentEvent),
                Converter = null,
                Getter = (object obj2) => ((AgentEvent)obj2).TranslatedHeaders,
                Setter = delegate(object obj2, System.Collections.Generic.List<AgentConfiguration> value)
                {
                    ((AgentEvent)obj2).TranslatedHeaders = value;
                },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TranslatedHeaders",
                JsonPropertyName = null
            }),
            JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AgentEvent),
                Converter = null,
                Getter = (object obj2) => ((AgentEvent)obj2).ShouldKeepHeader,
                Setter = delegate(object obj2, bool value)
                {
                    ((AgentEvent)obj2).ShouldKeepHeader = value;
                },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShouldKeepHeader",
                JsonPropertyName = null
            }),
            JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(AgentEvent),
                Converter = null,
                Getter = (object obj2) => ((AgentEvent)obj2).Result,
                Setter = delegate(object obj2, WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult value)
                {
                    ((AgentEvent)obj2).Result = value;
                },
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Result",
                JsonPropertyName = null
            })
        };
        return obj;
    }

    private void SerializePayload(global::System.Text.Json.Utf8JsonWriter writer, AgentEvent? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WritePropertyName(translatedHeadersName);
        WriteEntryList(writer, value.TranslatedHeaders);
        writer.WriteBoolean(shouldKeepHeaderName, value.ShouldKeepHeader);
        writer.WritePropertyName(resultName);
        JsonSerializer.Serialize(writer, value.Result, TranslateHeaderResultInfo);
        writer.WriteEndObject();
    }

    public JsonTypeInfo<WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult> TranslateHeaderResultInfo => translateHeaderResultInfo ?? (translateHeaderResultInfo = ((JsonTypeInfo<WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult>)Options.GetTypeInfo(typeof(WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult))));

    private JsonTypeInfo<WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult> CreateTranslateHeaderResultInfo(JsonSerializerOptions options)
    {
        if (!TryCreateValueInfo<WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult>(options, out JsonTypeInfo<WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult> jsonTypeInfo))
        {
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult>(options, JsonMetadataServices.GetEnumConverter<WelbeRia.PowerSyncPro.Agents.Dtos.PasswordAgent.TranslateHeaderResult>(options));
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    public JsonTypeInfo<AgentConfigPayload> PayloadInfo => agentRegistrationTypeInfo ?? (agentRegistrationTypeInfo = ((JsonTypeInfo<AgentConfigPayload>)Options.GetTypeInfo(typeof(AgentConfigPayload))));

    private JsonTypeInfo<AgentConfigPayload> CreatePayloadInfo(JsonSerializerOptions options)
    {
        ContextBuilder builder = new ContextBuilder();
        builder.options = options;
        if (!TryCreateValueInfo<AgentConfigPayload>(builder.options, out JsonTypeInfo<AgentConfigPayload> jsonTypeInfo))
        {
            JsonObjectInfoValues<AgentConfigPayload> objectInfo = new JsonObjectInfoValues<AgentConfigPayload>
            {
                ObjectCreator = () => new AgentConfigPayload(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = builder.InitializePropertyMetadata,
                ConstructorParameterMetadataInitializer = null,
                SerializeHandler = WriteRegistrationRequest
            };
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<AgentConfigPayload>(builder.options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
