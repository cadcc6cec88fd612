/*
 * A single process-wide instance maps channel IDs to message framers and routes calls and events
 * between callers and those framers. CreateChannel builds a channel from a per-type factory, wraps
 * it in a framer, registers it under the channel's ID and subscribes to its events. Connect,
 * SendMessage and Disconnect look the framer up by ID and delegate to it. Framer events are raised
 * again as this class's events, and a disconnect event also removes the channel from the map, so
 * an ID must be created again before it can be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using CSharp.Toolkit.Logging;
using Crestron.Zalbera.Presentation.Core.Transport.Channel;
using Crestron.Zalbera.Presentation.Core.Transport.Framing;

namespace Crestron.Zalbera.Presentation.Core.Transport
{
    public class ZalbeRaCommTransportLayer
    {
        private static readonly ZalbeRaCommTransportLayer  _instance    = new ZalbeRaCommTransportLayer();
        private const string                                Tag          = "zalbera.comm.transportlayer";

        private static readonly object                                                      _channelFactorySync = new object();
        /// <summary>
        /// Filled once in the static constructor, with AmWebSocket as its only entry, so
        /// CreateChannel rejects every other transport type.
        /// </summary>
        private static readonly Dictionary<AmCommChannelType, Func<ZalbeRaCommChannel>>    _channelFactory     = 
            new Dictionary<AmCommChannelType, Func<ZalbeRaCommChannel>>();

        /// <summary>
        /// A static lock guarding the channel map; with a single instance it acts as a per-instance
        /// lock.
        /// </summary>
        private static readonly object                          _channelsSync   = new object();
        /// <summary>
        /// Keyed by channel ID. Each framer wraps one channel and stays here until RemoveChannel
        /// runs, which a disconnect event triggers.
        /// </summary>
        private readonly Dictionary<string, AmMessageFramer>    _channels       = new Dictionary<string, AmMessageFramer>();

        static ZalbeRaCommTransportLayer()
        {
            _channelFactory.Add(AmCommChannelType.AmWebSocket,
                                () => {
               return new AmWebSocket();
            });
        }

        /// <summary>
        /// Private, so Instance is the only way to reach the transport layer.
        /// </summary>
        private ZalbeRaCommTransportLayer()
        {
        }

        public static ZalbeRaCommTransportLayer Instance
        {
            get
            {
                return _instance;
            }
        }

        public static string LocalAddress
        {
            get
            {
                // Resolves this host's name and returns its first IPv4 address as a string. If the
                // host has no IPv4 address, FirstOrDefault yields null and ToString throws
                // NullReferenceException.
                return (Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(
                    ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString());
            }
        }

        /// <summary>
        /// Returns null after logging when the ID is not registered, and the public callers turn
        /// that null into an ArgumentException.
        /// </summary>
        private AmMessageFramer GetChannelFramer(string channelId)
        {
            Log.Debug(Tag, "GetChannelFramer for channel ID: '" + channelId + "'");
            lock (_channelsSync)
            {
                AmMessageFramer channelFramer = null;
                try
                {
                    if (_channels.Count > 0 && _channels.ContainsKey(channelId))
                    {
                        if (!_channels.TryGetValue(channelId, out channelFramer))
                        {
                            Log.Error(Tag, "GetChannelFramer - Unable to retrieve framer for channel ID '" + channelId + "'");
                        }
                    }
                    else
                    {
                        Log.Error(Tag, "GetChannelFramer - No framer exists for channel ID '" + channelId + "'");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(Tag, "GetChannelFramer - Exception occured : '" + ex.Message + "'");
                }
                return channelFramer;
            }
        }

        public string CreateChannel(AmCommChannelType transportType, AMCommChannelConnectArgs connectArgs)
        {
            lock (_channelsSync)
            {
                // The factory lookup uses the transportType parameter, not any type carried by
                // connectArgs. An unregistered type throws ArgumentException.
                if (_channelFactory.ContainsKey(transportType))
                {
                    try
                    {
                        Func<ZalbeRaCommChannel> commChan;
                        if (_channelFactory.TryGetValue(transportType, out commChan))
                        {
                            // Calling this again with the same ID returns that ID without building
                            // a new framer. Args that differ only in Secure or ValidateCertificate
                            // therefore map to the existing channel.
                            if (_channels.Count > 0 && _channels.ContainsKey(connectArgs.ChannelId))
                            {
                                Log.Debug(Tag, "CreateChannel - channel already exists for channel ID: '" + connectArgs.ChannelId + "'");
                                return connectArgs.ChannelId;
                            }

                            Log.Debug(Tag, "CreateChannel - Creating channel for channel ID: '" + connectArgs.ChannelId + "'");
                            
                            AmMessageFramer channelFramer = null;
                            // The channel gets its args, then the framer wraps it and is
                            // initialised, and only then is it registered. An exception before the
                            // Add leaves the map unchanged, and it is logged and rethrown.
                            ZalbeRaCommChannel channel = commChan();
                            channel.SetConnectionArgs(connectArgs);
                            channelFramer = new AmMessageFramer(channel);
                            channelFramer.Init();
                            _channels.Add(channel.ChannelId, channelFramer);

                            // The handlers are attached after Init, so any event raised during
                            // Init does not reach this layer.
                            channelFramer.OnConnected       += OnChannelConnect;
                            channelFramer.OnReceived        += OnChannelReceive;
                            channelFramer.OnDisconnected    += OnChannelDisconnect;
                            channelFramer.OnError           += OnChannelError;
                            
                            return channel.ChannelId;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(Tag, "CreateChannel - Exception creating channel for channel ID '" + ex.Message + "'");
                        throw;
                    }
                }
                else
                {
                    throw new ArgumentException("CreateChannel - Unsupported or invalid transport type specified for channel creation");
                }

                // Reached only if the factory lookup fails after ContainsKey succeeded.
                return string.Empty;
            }
        }

        public void Connect(string channelId)
        {
            Log.Debug(Tag, "Connect for channel ID: '" + channelId + "'");
            // Throws ArgumentException for an unknown ID, including one removed by an earlier
            // disconnect.
            AmMessageFramer channelFramer = GetChannelFramer(channelId);
            if (channelFramer != null)
                channelFramer.Connect();
            else
                throw new ArgumentException("Channel ID [" + channelId + "] does not exist");
        }

        public void RemoveChannel(string channelId)
        {
            Log.Debug(Tag, "RemoveChannel for channel ID: '" + channelId + "'");
            lock (_channelsSync)
            {
                // Unsubscribes before removing, so the framer's later events no longer reach this
                // layer. The channel itself is not disconnected here. Unlike Connect, SendMessage
                // and Disconnect, an unknown ID is only logged, not thrown.
                if (_channels.Count > 0 && _channels.ContainsKey(channelId))
                {
                    AmMessageFramer channelFramer;
                    _channels.TryGetValue(channelId, out channelFramer);
                    
                    channelFramer.OnConnected       -= OnChannelConnect;
                    channelFramer.OnReceived        -= OnChannelReceive;
                    channelFramer.OnDisconnected    -= OnChannelDisconnect;
                    channelFramer.OnError           -= OnChannelError;

                    _channels.Remove(channelId);

                    Log.Debug(Tag, "RemoveChannel for channel ID: '" + channelId + "' completed");
                }
                else
                {
                    Log.Error(Tag, "RemoveChannel - Channel ID [" + channelId + "] does not exist");
                }
            }
        }

        /// <summary>
        /// Returns 0 whenever the framer accepts the call. An unknown ID throws instead of
        /// returning an error code.
        /// </summary>
        public int SendMessage(string channelId, uint messageType, byte[] data, ulong size)
        {
            AmMessageFramer channelFramer = GetChannelFramer(channelId);
            if (channelFramer != null)
            {
                channelFramer.Send(messageType, data, size);
            }
            else
            {
                throw new ArgumentException("Channel ID [" + channelId + "] does not exist");
            }

            return 0;
        }

        /// <summary>
        /// Asks the framer to close. The channel stays registered until its disconnect event
        /// arrives and OnChannelDisconnect removes it.
        /// </summary>
        public int Disconnect(string channelId)
        {
            Log.Debug(Tag, "Disconnect for channel ID: '" + channelId + "'");
            AmMessageFramer channelFramer = GetChannelFramer(channelId);

            if (channelFramer != null)
            {
                channelFramer.Disconnect();
            }
            else
            {
                throw new ArgumentException("Channel ID [" + channelId + "] does not exist");
            }

            return 0;
        }

        public event Action<ZalbeRaCommTransportLayer, string> OnConnected;

        private void OnChannelConnect(object sender, string channelId)
        {
            Log.Debug(Tag, "OnChannelConnect for channel ID: " + channelId);
            
            // Copying the delegate before the null check keeps a subscriber that detaches between
            // the check and the call from causing a null invocation.
            var handler = OnConnected;
            if (handler != null) handler(this, channelId);
        }

        public event Action<ZalbeRaCommTransportLayer, string, bool, string> OnDisconnected;

        private void OnChannelDisconnect(object sender, CommDisconnectEventArgs e)
        {
            Log.Debug(Tag, "OnChannelDisconnect for channel ID: " + e.ChannelId);
            
            Log.Debug(Tag, string.Format("   Code: [{0}]  |  Code Type: [{1}]  |  Closed cleanly: [{2}]  |  Reason: {3}", 
                                         e.Code, e.CodeType, e.WasClean, e.Reason));

            // The channel is removed before subscribers are told, so an OnDisconnected handler can
            // call CreateChannel with the same args and get a fresh channel.
            RemoveChannel(e.ChannelId);

            var handler = OnDisconnected;
            if (handler != null) handler(this, e.ChannelId, e.WasClean, e.Reason);
        }

        public event Action<ZalbeRaCommTransportLayer, string, ushort, byte[], ulong> OnMessageReceived;

        private void OnChannelReceive(object sender, CommReceivedEventArgs e)
        {
            var handler = OnMessageReceived;
            // The type is narrowed back to ushort. It was a ushort when CommReceivedEventArgs was
            // built, so no bits are lost.
            if (handler != null) handler(this, e.ChannelId, (ushort)e.MessageType, e.Data, e.Size);
        }

        public event Action<ZalbeRaCommTransportLayer, string, int, string> OnError;
        public event Action<ZalbeRaCommTransportLayer, string, ushort, string> OnReassemblyError;

        /// <summary>
        /// Errors are passed on without removing the channel; only a disconnect event unregisters
        /// it.
        /// </summary>
        private void OnChannelError(object sender, CommErrorEventArgs e)
        {
            Log.Debug(Tag, "OnChannelError: Received error event - " + e.Reason);

            var handler = OnError;
            if (handler != null) handler(this, e.ChannelId, e.Code, e.Reason);
        }
    }
}
