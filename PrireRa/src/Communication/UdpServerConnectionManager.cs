using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Communication
{
    /// <summary>
    /// Manager for monitoring UDP connections.
    /// </summary>
    public class UdpServerConnectionManager : ExceptionThrownEventSource, IDisposable
    {
        private bool _disposed;
        private bool _isReceiving;
        private bool _shouldReceive;
        private const string GHOST_IP = "192.168.25.1";
        private const int GHOST_PORT = 5250;
        private const string GHOST_KEY = "192.168.25.1:5250";

        /// <summary>
        /// Occurs when a connection has been established.
        /// </summary>
        public event EventHandler<ConnectionEstablishedEventArgs> ConnectionEstablished;

        private UdpClient _client;

        private int _localPort;

        /// <summary>
        /// Clears all existing connections.
        /// </summary>
        public void ClearConnections()
        {
            _connections.Clear();
        }

        /// <summary>
        /// Disposes the manager.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            StopReceiving();
            DisposeCore();
            _disposed = true;
        }

        // Raises ConnectionEstablished event.
        private void RaiseConnectionEstablished(IConnection connection, string remoteAddress)
        {
            ConnectionEstablished?.Invoke(this, new ConnectionEstablishedEventArgs(connection, remoteAddress));
        }

        private ConcurrentDictionary<string, UdpServerConnection> _connections = new ConcurrentDictionary<string, UdpServerConnection>();
        private readonly object _checkGhostLock = new object();
        private readonly object _receiveLock = new object();
        private bool _shouldCheckGhost;
        private byte[] _heartbeat = MavlinkUtil.StructureToByteArray(new mavlink_heartbeat_t
        {
            type = 6,
            autopilot = 0,
            mavlink_version = 0x3
        });

        /// <summary>
        /// Initializes a new instance of <see cref="UdpServerConnectionManager"/> class.
        /// </summary>
        /// <param name="localPort">The local port for receiving datagrams.</param>
        public UdpServerConnectionManager(int localPort = 5250)
        {
            _client = new UdpClient(_localPort = localPort);
        }

        /// <summary>
        /// Broadcast a datagram within the LAN.
        /// </summary>
        /// <param name="datagram">Datagram to be sent.</param>
        /// <param name="port">Destination port.</param>
        /// <returns>An asynchronous task.</returns>
        public async Task BroadcastAsync(byte[] datagram, int port = 5250)
        {
            await _client.SendAsync(datagram, datagram.Length, new IPEndPoint(IPAddress.Broadcast, port));
        }

        /// <summary>
        /// Starts receiving datagrams from remote connections.
        /// </summary>
        public void StartReceiving()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(UdpServerConnectionManager));
            }
            if (_shouldReceive && _isReceiving)
            {
                return;
            }

            _shouldReceive = true;
            _shouldCheckGhost = true;

            Task.Factory.StartNew(() =>
            {
                lock (_receiveLock)
                {
                    _isReceiving = true;
                    while (_shouldReceive)
                    {
                        IPEndPoint remoteEp = null;
                        try
                        {
                            var datagram = _client.Receive(ref remoteEp);

                            var remote = remoteEp.ToString();
                            if (!_connections.ContainsKey(remote))
                            {
                                // The lambda reads _client on each send, so a connection keeps
                                // working after a receive error has replaced the client.
                                var conn = new UdpServerConnection(remoteEp, (d, n, ep) => _client.SendAsync(d, n, ep));
                                _connections.TryAdd(remote, conn);

                                RaiseConnectionEstablished(conn, remoteEp.Address.ToString());
                            }
                            _connections[remote].EnqueueDatagram(datagram);
                        }
                        catch (Exception e)
                        {
                            RaiseExceptionThrown(e);
                            _client.Close();
                            Thread.Sleep(500);
                            // After StopReceiving or Dispose nothing is bound again; a failed
                            // rebind is reported and tried again on the next pass.
                            if (_shouldReceive)
                            {
                                try
                                {
                                    _client = new UdpClient(_localPort);
                                }
                                catch (Exception ex)
                                {
                                    RaiseExceptionThrown(ex);
                                }
                            }
                            continue;
                        }
                    }
                    _isReceiving = false;
                }
            }, TaskCreationOptions.LongRunning);

            Task.Factory.StartNew(() =>
            {
                lock (_checkGhostLock)
                {
                    while (_shouldCheckGhost)
                    {
                        if (!_connections.ContainsKey(GHOST_KEY))
                        {
                            try
                            {
                                // probe the default aircraft address
                                _client.Send(_heartbeat, _heartbeat.Length, GHOST_IP, GHOST_PORT);
                            }
                            catch { }
                        }
                        Thread.Sleep(1000);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Stops receiving datagrams.
        /// </summary>
        public void StopReceiving()
        {
            _shouldReceive = false;
            _shouldCheckGhost = false;
        }

        private void DisposeCore()
        {
            _client.Close();
        }
    }
}
