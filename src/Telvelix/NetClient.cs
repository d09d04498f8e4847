using System;
using UnityEngine;
using UnityEngine.Networking;
using UE = UnityEngine;
using SPObject = System.Object;

namespace Telvelix
{
    /// <summary>
    /// Wraps one host and one channel of Unity's NetworkTransport for a single connection to the
    /// server at IPAddress and Port.
    /// </summary>
    public class NetClient {
        public string       IPAddress { get; private set; }
        public int          Port { get; private set; }
        public QosType      Type { get; private set; }
        public NetworkError LastError { get { return (NetworkError)m_LastError; } }
        public int          BufferSize { get { return m_BufferSize; } }
        /// <summary>
        /// The transport never hands out connection id 0, so 0 is used here to mean no open
        /// connection.
        /// </summary>
        public bool         IsConnected { get { return m_ConnectionId != 0; } }
        
        public NetClient(QosType type, string ip, int port) {
            Type = type;
            IPAddress = ip;
            Port = port;

            // NetworkTransport.Init must run before AddHost; the static flag keeps a later instance
            // from calling Init again.
            if (!IsInitNetworkTransport) {
                NetworkTransport.Init(new GlobalConfig() { MaxPacketSize = 1024 });
                IsInitNetworkTransport = true;
            }

            ConnectionConfig cfg = new ConnectionConfig();
            // Kept equal to the global MaxPacketSize of 1024 so that packets on this connection
            // fit the transport limit.
            cfg.PacketSize = 1024;
            // The receive buffer holds one whole packet.
            m_BufferSize = cfg.PacketSize;
            m_Buffer = new byte[m_BufferSize];
            m_ChannelId = cfg.AddChannel(Type);

            // The topology allows at most 10 connections on this host.
            HostTopology topo = new HostTopology(cfg, 10);
            // Port 0 lets the transport pick a free local port; Port is the remote side's, used
            // by Connect.
            m_HostId = NetworkTransport.AddHost(topo, 0);
        }

        public NetworkError Connect() {
            // The returned id is stored even on failure, so check the returned error before
            // relying on IsConnected.
            m_ConnectionId = NetworkTransport.Connect(m_HostId, IPAddress, Port, 0, out m_LastError);
            return LastError;
        }

        public NetworkError Send(byte[] data) {
            // The whole array is sent as one message, so data must not be null and must fit the
            // packet size.
            NetworkTransport.Send(m_HostId, m_ConnectionId, m_ChannelId, data, data.Length, out m_LastError);
            return LastError;
        }

        public string RecvPoll() {
            int receivedSize = m_BufferSize;

            // Receive polls every host; the event's host, connection and channel ids go to locals,
            // so this client's own ids are kept.
            int hostId, connectionId, channelId;
            NetworkEventType type = NetworkTransport.Receive(out hostId, out connectionId, out channelId, m_Buffer, m_BufferSize, out receivedSize, out m_LastError);
            switch (type) {
                case NetworkEventType.DataEvent:
                    break;
                case NetworkEventType.ConnectEvent:
                    break;
                case NetworkEventType.DisconnectEvent:
                    break;
                case NetworkEventType.BroadcastEvent:
                    break;
                case NetworkEventType.Nothing:
                    break;
            }

            return string.Empty;
        }

        public string Recv() {
            int receivedSize = m_BufferSize;
            // Polls only this client's host; the event's connection and channel ids go to locals,
            // so this client's own ids are kept.
            int connectionId, channelId;
            NetworkEventType type = NetworkTransport.ReceiveFromHost(m_HostId, out connectionId, out channelId, m_Buffer, BufferSize, out receivedSize, out m_LastError);
            switch (type) {
                case NetworkEventType.DataEvent:
                    break;
                case NetworkEventType.ConnectEvent:
                    break;
                case NetworkEventType.DisconnectEvent:
                    break;
                case NetworkEventType.BroadcastEvent:
                    break;
                case NetworkEventType.Nothing:
                    break;
            }

            return string.Empty;
        }

        public int Disconnect() {
            // The id is cleared only when the transport accepts the disconnect, so IsConnected
            // stays true after a failed call.
            if (NetworkTransport.Disconnect(m_HostId, m_ConnectionId, out m_LastError)) {
                m_ConnectionId = 0;
            }
            return m_LastError;
        }

        #region Private
        static bool IsInitNetworkTransport = false;

        int m_HostId;
        int m_ConnectionId;
        int m_ChannelId;
        
        byte m_LastError;
        byte[] m_Buffer;
        int m_BufferSize;
        #endregion
    }
} // end of namespace Telvelix
