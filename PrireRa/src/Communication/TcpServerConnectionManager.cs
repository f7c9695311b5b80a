using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PrireRa.Communication
{
    /// <summary>
    /// Manager for monitoring TCP connections.
    /// </summary>
    public class TcpServerConnectionManager : ExceptionThrownEventSource, IDisposable
    {
        private bool _disposed;
        private bool _isListening;
        private TcpListener _listener;
        private int _localPort;
        private bool _shouldListen;

        /// <summary>
        /// Occurs when a connection has been established.
        /// </summary>
        public event EventHandler<ConnectionEstablishedEventArgs> ConnectionEstablished;

        /// <summary>
        /// Initializes a new instance of <see cref="TcpServerConnectionManager"/> class.
        /// </summary>
        /// <param name="localPort">The local port to listen on.</param>
        public TcpServerConnectionManager(int localPort = 5250)
        {
            _localPort = localPort;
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

            StopListening();
            _disposed = true;
        }

        /// <summary>
        /// Starts to listen remote connections.
        /// </summary>
        /// <returns>Whether the operation succeeds.</returns>
        public bool StartListening()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(TcpServerConnectionManager));
            }

            if (_shouldListen && _isListening)
            {
                return true;
            }

            _listener = new TcpListener(IPAddress.Any, _localPort);
            _listener.Start();

            _shouldListen = true;
            Task.Factory.StartNew(async () =>
            {
                while (_isListening)
                {
                    await Task.Delay(5);
                }

                _isListening = true;
                while (_shouldListen)
                {
                    try
                    {
                        var tcpClient = await _listener.AcceptTcpClientAsync();

                        if (_shouldListen)
                        {
                            ConnectionEstablished?.Invoke(this, new ConnectionEstablishedEventArgs(new TcpServerConnection(tcpClient), (tcpClient.Client.RemoteEndPoint as IPEndPoint).Address.ToString()));
                        }
                        else
                        {
                            // Accepted after StopListening: nobody takes it, so it is closed here.
                            tcpClient.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        RaiseExceptionThrown(e);
                    }
                }

                _isListening = false;
            });

            return true;
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void StopListening()
        {
            _shouldListen = false;
            _listener?.Stop();
        }
    }
}
