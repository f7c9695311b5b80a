/*
 * Listens on one UDP port and turns each distinct sender endpoint into a connection object that
 * queues that sender's datagrams. StartReceiving creates the socket if needed and starts a
 * long-running task that runs LoopToReceive. That loop blocks on Receive, registers unseen
 * senders, raises ConnectionEstablished once for each new key, then enqueues the payload.
 * StopReceiving only clears a flag the loop checks between datagrams. Dispose stops the loop and
 * closes the socket, which BroadcastAsync also uses.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Communication
{
    /// <summary>
    /// udp协议的服务端
    /// </summary>
    public class UdpServer : ExceptionThrownEventSource, IDisposable
    {
        readonly int _localPort;
        UdpClient _client;
        /// <summary>
        /// Keyed by the sender endpoint's string form, address plus port, so one host sending from
        /// two ports yields two connections.
        /// </summary>
        Dictionary<string, UdpServerConnection> _connections;

        public event EventHandler<ConnectionEstablishedEventArgs> ConnectionEstablished;
        bool _disposed;
        bool _isReceiving;
        readonly object _receiveLock;
        bool _shouldReceive;

        /// <summary>
        /// 清空当前所有连线
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearConnections()
        {
            // After clearing, the next datagram from any sender is treated as new and raises
            // ConnectionEstablished again.
            _connections.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            if (_disposed)
                return;

            StopReceiving();
            DisposeCore();
            // Set only after stopping and closing, so a repeated Dispose returns at the first
            // check.
            _disposed = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseConnectionEstablished(IConnection connection, string remoteAddress, int remotePort)
        {
            // Copying to a local keeps the invoke from seeing null if the last handler
            // unsubscribes between the check and the call.
            var handler = ConnectionEstablished;
            handler?.Invoke(this, new ConnectionEstablishedEventArgs(connection, remoteAddress));
        }

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UdpServer(int localPort = 5250)
        {
            _connections = new Dictionary<string, UdpServerConnection>();
            _receiveLock = new object();

            _localPort = localPort;
        }

        #endregion
        #region Properties

        public int LocalPort { [MethodImpl(MethodImplOptions.NoInlining)]get { return _localPort; } }

        #endregion
        #region Methods

        /// <summary>
        /// 广播
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task BroadcastAsync(byte[] datagram, int port = 5250)
        {
            // Before StartReceiving there is no client yet; the one made here is then kept.
            if (_client == null)
            {
                _client = new UdpClient(LocalPort);
            }
            // The port defaults to the server's default listening port, but it is independent of
            // LocalPort.
            await _client.SendAsync(datagram, datagram.Length, new IPEndPoint(IPAddress.Broadcast, port));
        }

        /// <summary>
        /// 开始收数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartReceiving()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().FullName);
            // Returns only when a loop is both wanted and running. After StopReceiving, a call
            // here starts another task even if the old loop is still inside Receive, and the lock
            // in LoopToReceive makes it wait.
            if (_shouldReceive && _isReceiving)
                return;

            _shouldReceive = true;
            if (_client == null)
            {
                _client = new UdpClient(LocalPort);
            }
            // LongRunning because the loop holds its thread blocked in Receive for as long as
            // receiving continues.
            Task.Factory.StartNew(LoopToReceive, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 停止收数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopReceiving()
        {
            _shouldReceive = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisposeCore()
        {
            if (_client != null)
            {
                _client.Close();
            }
        }

        //线程不停的获取udp数据
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoopToReceive()
        {
            // Only one loop may read the socket at a time; a second task waits here until the
            // first exits.
            lock (_receiveLock)
            {
                _isReceiving = true;

                IPEndPoint remoteEP;
                IPEndPoint bindEP = new IPEndPoint(IPAddress.Any, 0);
                while (_shouldReceive)
                {
                    // Reset on each pass because Receive overwrites remoteEP with the actual
                    // sender.
                    remoteEP = bindEP;
                    try
                    {
                        var bytesReceived = _client.Receive(ref remoteEP);

                        var connectionRemoteAddress = remoteEP.Address.ToString();
                        // Datagrams from these two fixed sender addresses are dropped before any
                        // connection is looked up or created.
                        if (connectionRemoteAddress == "192.168.0.60" || connectionRemoteAddress == "10.1.1.167") //我们的广播地址，自己不处理
                            continue;

                        // The key has the form address:port, matching how _connections is indexed.
                        string connectionKey = remoteEP.ToString();
                        if (!_connections.ContainsKey(connectionKey))//有计算机的连线连上来
                        {
                            // The lambda reads _client on each send, so the connection keeps working
                            // after a receive error has replaced the client.
                            var connection = new UdpServerConnection(remoteEP, (d, n, ep) => _client.SendAsync(d, n, ep));//新增一个计算机与api的连线
                            _connections.Add(connectionKey, connection);
                            RaiseConnectionEstablished(connection, connectionRemoteAddress, remoteEP.Port);
                        }
                        _connections[connectionKey].EnqueueDatagram(bytesReceived);//收到数据丢到对应的队列中，api拿的时候取出来
                    }
                    catch (Exception ex)
                    {
                        // On any error the socket is closed and, after a half-second pause,
                        // rebound to the same port if receiving is still wanted. A failed rebind
                        // is swallowed; the next Receive on the closed client then throws, and the
                        // retry repeats.
                        RaiseExceptionThrown(ex);
                        _client.Close();
                        Thread.Sleep(500);
                        if (_shouldReceive)
                        {
                            try
                            {
                                _client = new UdpClient(LocalPort);
                            }
                            catch { }
                        }
                    }
                }

                // Cleared before the lock is released, so a task waiting on the lock sets it again
                // as it enters.
                _isReceiving = false;
            }
        }

        #endregion
    }
}
