/*
 * Opens a UDP client socket and connects it to one remote host, binding to LocalPort if one is
 * set. A background loop blocks on Receive and passes each datagram to the base class's
 * EnqueueDatagram, where ReadAsync picks it up. OpenAsync must run before any traffic flows. Close
 * or Dispose cancels the loop's token and shuts the socket. The caller and the loop share _client,
 * the two receive flags and _cts without locking.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Communication
{
    public class UdpConnection : UdpConnectionBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UdpConnection(string remoteHostName, int remotePort = 5250, int? localPort = null) : base(remoteHostName, remotePort)
        {
            _remoteHostName = remoteHostName;
            _remotePort = remotePort;
            LocalPort = localPort;
        }

        protected UdpClient _client;
        private bool _isReceiving;
        private bool _shouldReceive;
        private CancellationTokenSource _cts;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Task OpenAsync()
        {
            if (!IsOpen)
            {
                // IsOpen is set before the socket exists so that datagrams arriving as soon as the
                // loop starts pass the IsOpen check in EnqueueDatagram; it is reset below if setup
                // fails.
                IsOpen = true;
                try
                {
                    // With a local port the client binds to it, and otherwise the system picks
                    // one; Connect fixes the remote endpoint, so SendAsync needs no address.
                    _client = LocalPort != null ? new UdpClient(LocalPort.Value) : new UdpClient();
                    _client?.Connect(_remoteHostName, _remotePort);
                    StartReceiving();
                }
                catch (Exception ex)
                {
                    RaiseExceptionThrown(ex);
                    IsOpen = false;
                    try
                    {
                        _client?.Close();
                    }
                    catch { }

                    throw ex;
                }
            }

            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Task SendAsync(byte[] datagram, int bytes)
        {
            return _client?.SendAsync(datagram, bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartReceiving()
        {
            // A second start is skipped only while a loop is already running and still wanted.
            if (_shouldReceive && _isReceiving)
                return;

            _shouldReceive = true;
            _cts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                _isReceiving = true;
                IPEndPoint remoteEP = null;
                while (_shouldReceive)
                {
                    try
                    {
                        // Receive blocks this pool thread until a datagram arrives or the socket
                        // is closed, and closing it from Close makes this call throw.
                        var receivedData = _client?.Receive(ref remoteEP);
                        if (receivedData != null)
                            EnqueueDatagram(receivedData);
                    }
                    catch (Exception ex)
                    {
                        RaiseExceptionThrown(ex);

                        // Only a failed receive pauses; cancelling _cts makes this delay throw,
                        // which is what ends the loop.
                        try
                        {
                            await Task.Delay(10, _cts.Token);
                        }
                        catch { break; }
                    }
                }

                _isReceiving = false;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Close()
        {
            // Cancelling first means the receive that fails when the client closes meets a
            // cancelled delay, so the loop exits instead of retrying.
            _cts?.Cancel();
            if (IsOpen)
            {
                IsOpen = false;
                _shouldReceive = false;
                _client?.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            _cts?.Cancel();
            (_client as IDisposable)?.Dispose();
        }
    }
}
