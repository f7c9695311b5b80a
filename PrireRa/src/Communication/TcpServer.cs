/*
 * Accepts TCP connections on a local port and hands each one to subscribers of
 * ConnectionEstablished, along with the remote address and port. StartListening opens a listener
 * and starts a background accept loop, and StopListening clears the flag that loop checks. Errors
 * inside the loop are reported through RaiseExceptionThrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PrireRa.Communication
{
	//
	// 摘要:
	//     TCP 服务模块
	public class TcpServer : ExceptionThrownEventSource, IDisposable
	{
		private TcpListener _listener;

		private int _localPort;

		private bool _disposed;

		private bool _shouldListen;

		private bool _isListening;

		public event EventHandler<ConnectionEstablishedEventArgs> ConnectionEstablished;

		//
		// 摘要:
		//     TcpServer 类的新实例。
		//
		// 参数:
		//   localPort:
		//     本机上监听的端口。
		public TcpServer(int localPort = 5250)
		{
			_localPort = localPort;
		}

		//
		// 摘要:
		//     销毁此模块所使用的所有资源。
		public void Dispose()
		{
			if (!_disposed)
			{
				StopListening();
				_disposed = true;
			}
		}

		//
		// 摘要:
		//     开始接受底层 TCP 连接。
		//
		// 异常:
		//   T:System.ObjectDisposedException:
		//     在此模块已销毁后异常。
		public void StartListening()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException("TcpServer was disposed");
			}
			// Nothing happens only when both flags are set. After a stop whose loop is still
			// winding down, a new listener and loop are still created.
			if (!_shouldListen || !_isListening)
			{
				_shouldListen = true;
				_listener = new TcpListener(IPAddress.Any, _localPort);
				_listener.Start();
				Task.Run(() => LoopToListen());
			}
		}

		//
		// 摘要:
		//     异步循环监听并接收 TCP 连接。
		//
		// 返回结果:
		//     System.Threading.Tasks.Task
		private async Task LoopToListen()
		{
			// A loop started by an earlier StartListening may still be running, so poll every 5 ms
			// until it clears the flag.
			while (_isListening)
			{
				await Task.Delay(5);
			}
			_isListening = true;
			while (_shouldListen)
			{
				try
				{
					TcpClient tcpClient = await _listener.AcceptTcpClientAsync();
					IPEndPoint iPEndPoint = tcpClient.Client.RemoteEndPoint as IPEndPoint;
					this.ConnectionEstablished?.Invoke(this, new ConnectionEstablishedEventArgs(new TcpServerConnection(tcpClient), iPEndPoint.Address.ToString(), iPEndPoint.Port));
				}
				catch (Exception exception)
				{
					// Failures are reported and the loop keeps accepting while _shouldListen stays
					// true.
					RaiseExceptionThrown(exception);
				}
			}
			_isListening = false;
		}

		//
		// 摘要:
		//     停止接受底层 TCP 连接。
		public void StopListening()
		{
			_shouldListen = false;
			// Stopping the listener makes a pending accept fail, so the loop gets past its await
			// and sees the cleared flag.
			_listener?.Stop();
		}
	}
}
