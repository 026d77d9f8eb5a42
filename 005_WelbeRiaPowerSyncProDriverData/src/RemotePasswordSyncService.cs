#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace WelbeRia.PowerSyncPro.Driver.Data {
  public static partial class RemotePasswordSyncService
  {
    static readonly string __ServiceName = "PowerSyncPro.v201.RemotePasswordSyncService";

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncRequest> __Marshaller_PowerSyncPro_202_PasswordSyncRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncControlMessage> __Marshaller_PowerSyncPro_202_PasswordSyncControlMessage = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncControlMessage.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncResultMessage> __Marshaller_PowerSyncPro_202_PasswordSyncResultMessage = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncResultMessage.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncCommand> __Marshaller_PowerSyncPro_202_PasswordSyncCommand = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncCommand.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage> __Marshaller_PowerSyncPro_202_RelatedAgentRequestMessage = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage> __Marshaller_PowerSyncPro_202_RelatedAgentResponseMessage = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage.Parser));

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncRequest, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncControlMessage> __Method_RemotePasswordStream = new grpc::Method<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncRequest, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncControlMessage>(
        grpc::MethodType.DuplexStreaming,
        __ServiceName,
        "RemotePasswordStream",
        __Marshaller_PowerSyncPro_202_PasswordSyncRequest,
        __Marshaller_PowerSyncPro_202_PasswordSyncControlMessage);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncResultMessage, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncCommand> __Method_PasswordSyncStream = new grpc::Method<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncResultMessage, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncCommand>(
        grpc::MethodType.DuplexStreaming,
        __ServiceName,
        "PasswordSyncStream",
        __Marshaller_PowerSyncPro_202_PasswordSyncResultMessage,
        __Marshaller_PowerSyncPro_202_PasswordSyncCommand);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage, global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage> __Method_GetRelatedAgents = new grpc::Method<global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage, global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetRelatedAgents",
        __Marshaller_PowerSyncPro_202_RelatedAgentRequestMessage,
        __Marshaller_PowerSyncPro_202_RelatedAgentResponseMessage);

    /// <summary>Descriptor for this service.</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::WelbeRia.PowerSyncPro.Driver.Data.RemotePasswordSyncReflection.Descriptor.Services[0]; }
    }

    /// <summary>Client for RemotePasswordSyncService</summary>
    public partial class RemotePasswordSyncServiceClient : grpc::ClientBase<RemotePasswordSyncServiceClient>
    {
      /// <summary>Creates a new client for RemotePasswordSyncService</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public RemotePasswordSyncServiceClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for RemotePasswordSyncService that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public RemotePasswordSyncServiceClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected RemotePasswordSyncServiceClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected RemotePasswordSyncServiceClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncDuplexStreamingCall<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncRequest, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncControlMessage> RemotePasswordStream(grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return RemotePasswordStream(new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncDuplexStreamingCall<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncRequest, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncControlMessage> RemotePasswordStream(grpc::CallOptions options)
      {
        return CallInvoker.AsyncDuplexStreamingCall(__Method_RemotePasswordStream, null, options);
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncDuplexStreamingCall<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncResultMessage, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncCommand> PasswordSyncStream(grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return PasswordSyncStream(new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncDuplexStreamingCall<global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncResultMessage, global::WelbeRia.PowerSyncPro.Driver.Data.PasswordSyncCommand> PasswordSyncStream(grpc::CallOptions options)
      {
        return CallInvoker.AsyncDuplexStreamingCall(__Method_PasswordSyncStream, null, options);
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage GetRelatedAgents(global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetRelatedAgents(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage GetRelatedAgents(global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage request, grpc::CallOptions options)
      {
        return CallInvoker.BlockingUnaryCall(__Method_GetRelatedAgents, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage> GetRelatedAgentsAsync(global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetRelatedAgentsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentResponseMessage> GetRelatedAgentsAsync(global::WelbeRia.PowerSyncPro.Driver.Data.RelatedAgentRequestMessage request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetRelatedAgents, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected override RemotePasswordSyncServiceClient NewInstance(ClientBaseConfiguration configuration)
      {
        return new RemotePasswordSyncServiceClient(configuration);
      }
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_FAST_SERIALIZATION
      if (message is global::Google.Protobuf.IBufferMessage)
      {
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        context.Complete();
        return;
      }
      #endif
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_FAST_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

  }
}
#endregion
