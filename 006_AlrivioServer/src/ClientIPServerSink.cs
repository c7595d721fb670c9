using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace Alrivio.Server
{
	/// <summary>
	/// Stores the caller's IP address, which the TCP channel (.NET and Mono alike) puts into the request
	/// headers, in the call context where AxListener reads it as "ClientIPAddress"
	/// </summary>
	public class ClientIPServerSink : IServerChannelSink
	{
		private IServerChannelSink next;

		public ClientIPServerSink(IServerChannelSink next)
		{
			this.next = next;
		}

		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders,
			Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			CallContext.SetData("ClientIPAddress", requestHeaders[CommonTransportKeys.IPAddress] as IPAddress);
			return next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
		}

		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			sinkStack.AsyncProcessResponse(msg, headers, stream);
		}

		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
		{
			return null;
		}

		public IServerChannelSink NextChannelSink
		{
			get { return next; }
		}

		public IDictionary Properties
		{
			get { return null; }
		}
	}
}
