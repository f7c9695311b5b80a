/*
 * Represents one remote peer with no socket of its own. Sends go through the supplied function
 * together with RemoteEP, and incoming data reaches ReadAsync only when something calls
 * EnqueueDatagram. Opening and closing only flip IsOpen.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrireRa.Communication
{
	internal class UdpServerConnection : UdpConnectionBase
	{
		private readonly Func<byte[], int, IPEndPoint, Task<int>> _sendFunc;
		public IPEndPoint RemoteEP { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UdpServerConnection(IPEndPoint remoteEP, Func<byte[], int, IPEndPoint, Task<int>> sendFunc)
			: base(remoteEP.Address.ToString(), remoteEP.Port)
		{
			RemoteEP = remoteEP;
			_sendFunc = sendFunc;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Close()
		{
			IsOpen = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override Task OpenAsync()
		{
			IsOpen = true;
			return TaskUtils.CompletedTask;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override async Task SendAsync(byte[] datagram, int bytes)
		{
			try
			{
				// The returned byte count is discarded, and send failures are reported as events
				// instead of being thrown back to WriteAsync.
				_ = await _sendFunc(datagram, bytes, RemoteEP).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				RaiseExceptionThrown(ex);
			}
		}
	}
}
