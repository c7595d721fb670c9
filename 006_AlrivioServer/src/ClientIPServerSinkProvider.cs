/*
 * Joins the .NET Remoting server sink chain: CreateSink has the next provider build its sink
 * first, then wraps it in a ClientIPServerSink that runs ahead of it.
 */
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using Alrivio.Util;

namespace Alrivio.Server
{
	/// <summary>
	/// Provides the sink that captures the client's IP address
	/// </summary>
	public class ClientIPServerSinkProvider : IServerChannelSinkProvider
	{
	    private IServerChannelSinkProvider next = null;

        public void GetChannelData(IChannelDataStore channelData) {}
        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {  
                IServerChannelSink nextSink = null;
                // When this is the last provider, Next is null and the new sink gets a null next
                // sink.
                if (next != null)
                {
                    nextSink = next.CreateSink(channel);
                }
 
                return new ClientIPServerSink(nextSink);
        }    
        public IServerChannelSinkProvider Next
        {
            get { return next;}
            set { next = value;}
        }	
	}
}
