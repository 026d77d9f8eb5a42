/*
 * Defines the client side of a gRPC service with one bidirectional streaming method. Static
 * marshallers turn the request and response protobuf messages into wire bytes and back. They use
 * the buffer writer and read-only sequence paths when the message type supports them, and byte
 * arrays otherwise. The Method object ties the service name, the method name and both marshallers
 * together, and the client hands it to its CallInvoker to open a duplex call whose streams the
 * caller then writes to and reads from.
 */
#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace WelbeRia.PowerSyncPro.Driver.Data {
  public static class SidHistorySyncProcess
  {
    /// <summary>
    /// Service part of the full method path, so it must match the name the server registers for
    /// calls to reach it.
    /// </summary>
    static readonly string __ServiceName = A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(15627);

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      // Messages implementing IBufferMessage can be written straight into the transport's buffer
      // writer without an intermediate array.
      if ((object)message is global::Google.Protobuf.IBufferMessage)
      {
        // The length is declared before writing so the writer knows the payload size, and Complete
        // then marks the payload finished.
        context.SetPayloadLength(message.CalculateSize());
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        context.Complete();
        return;
      }
      // Fallback for other messages: serialize into a new array and hand it over in one call.
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
      /// <summary>
      /// Evaluated once per T by the generic class's static initializer, so the reflection check is
      /// not repeated for each message received.
      /// </summary>
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        // Parses directly from the received sequence without copying it into an array.
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      // Otherwise the payload is first copied into a new array.
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    /// <summary>
    /// Each marshaller pairs the shared serializer with a deserializer bound to that message's
    /// Parser, one for the request type and one for the response type.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncCreatedRequest> __Marshaller_SidHistorySyncProcess_SidHistorySyncCreatedRequest = grpc::Marshallers.Create<global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncCreatedRequest>(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncCreatedRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncResponse> __Marshaller_SidHistorySyncProcess_SidHistorySyncResponse = grpc::Marshallers.Create<global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncResponse>(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncResponse.Parser));

    /// <summary>
    /// DuplexStreaming lets both sides send message streams independently over one call. The method
    /// name is combined with __ServiceName to form the call path.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncCreatedRequest, global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncResponse> __Method_SidHistorySyncDataSend = new grpc::Method<global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncCreatedRequest, global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncResponse>(
        grpc::MethodType.DuplexStreaming,
        __ServiceName,
        A.c9395c1834356cbffa8a79c8eeb6cea5e.c696847306a5a304dc707cfd07de69204(15700),
        __Marshaller_SidHistorySyncProcess_SidHistorySyncCreatedRequest,
        __Marshaller_SidHistorySyncProcess_SidHistorySyncResponse);

    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      // Takes the first service of that file's descriptor, so this service has to stay first in
      // that file's service list.
      get { return global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncRunnerReflection.Descriptor.Services[0]; }
    }

    /// <summary>
    /// The constructors only forward to ClientBase, which keeps the CallInvoker that every call
    /// goes through.
    /// </summary>
    public class SidHistorySyncProcessClient : grpc::ClientBase<SidHistorySyncProcessClient>
    {
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public SidHistorySyncProcessClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public SidHistorySyncProcessClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected SidHistorySyncProcessClient() : base()
      {
      }
      /// <summary>
      /// Used by NewInstance so ClientBase can build reconfigured copies of the client.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected SidHistorySyncProcessClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncDuplexStreamingCall<global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncCreatedRequest, global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncResponse> SidHistorySyncDataSend(grpc::Metadata headers = null, global::System.Nullable<global::System.DateTime> deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        // Bundles headers, deadline and cancellation token into CallOptions and delegates to the
        // overload below; a null deadline sets no deadline.
        return SidHistorySyncDataSend(new grpc::CallOptions(headers, deadline, cancellationToken));
      }

      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncDuplexStreamingCall<global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncCreatedRequest, global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncResponse> SidHistorySyncDataSend(grpc::CallOptions options)
      {
        // The null host means the channel's own target is used. Requests are then written through
        // the returned call's RequestStream, and responses are read from its ResponseStream.
        return CallInvoker.AsyncDuplexStreamingCall<global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncCreatedRequest, global::WelbeRia.PowerSyncPro.Driver.Data.SidHistorySyncResponse>(__Method_SidHistorySyncDataSend, null, options);
      }

      [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
      protected override SidHistorySyncProcessClient NewInstance(ClientBaseConfiguration configuration)
      {
        // Called by ClientBase when it derives a new client with altered configuration.
        return new SidHistorySyncProcessClient(configuration);
      }
    }

  }
}
#endregion
