/*
 * Turns queued UDP datagrams into a byte stream. Receivers push whole datagrams through
 * EnqueueDatagram into a concurrent queue. ReadAsync drains them byte by byte and keeps the partly
 * read datagram in _currentByteArray and _currentIndex between calls. WriteAsync sends through the
 * subclass's SendAsync, and all three methods report failures through RaiseExceptionThrown instead
 * of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Communication
{
	public abstract class UdpConnectionBase : SocketConnectionBase
	{
		private byte[] _currentByteArray;
		private int _currentIndex;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public UdpConnectionBase(string remoteHostName, int remotePort = 5250)
		{
			this._inputQueue = new ConcurrentQueue<byte[]>();
			this._remoteHostName = remoteHostName;
			this._remotePort = remotePort;
		}

		private readonly ConcurrentQueue<byte[]> _inputQueue;
		private static readonly char[] s_ipSeparators = new[] { '.', ':' };

		public int? LocalPort { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		public override bool IsOpen { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] protected set; }
		public override string SuggestedId { [MethodImpl(MethodImplOptions.NoInlining)] get => $"{_remoteHostName}:{_remotePort}"; }

		public override string SuggestedName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Try to return last substring
				int index = _remoteHostName.LastIndexOfAny(s_ipSeparators);
				if (index <= 0)
					return _remoteHostName.Substring(index + 1);

				return _remoteHostName.Substring(_remoteHostName.LastIndexOfAny(s_ipSeparators, index - 1) + 1);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override async Task<int> ReadAsync(byte[] buffer, int offset, int size, CancellationToken token)
		{
			if (!IsOpen)
				return 0;

			try
			{
				// The loop fills exactly size bytes, pulling new datagrams as needed: with size 10
				// and datagrams of 6 and 8 bytes, it copies all 6, then 4, and the last 4 stay for
				// the next call. The method returns size or 0, never a partial count.
				int maximum = offset + size;
				int index = offset;
				while (index < maximum)
				{
					if (this._currentByteArray == null ||
					    this._currentIndex >= this._currentByteArray.Length)
					{
						while (this._inputQueue.Count <= 0)
						{
							if (!IsOpen || token.IsCancellationRequested)
								return 0;

							// Polls every 5 ms; a cancelled token makes this Delay throw, which
							// ends in the catch below and returns 0.
							await Task.Delay(5, token).ConfigureAwait(false);
						}

						while (!this._inputQueue.TryDequeue(out this._currentByteArray))
						{
							if (!IsOpen || token.IsCancellationRequested)
								return 0;

							await Task.Delay(5, token).ConfigureAwait(false);
						}

						this._currentIndex = 0;
						continue;
					}

					// With a null buffer the bytes are still consumed, only not copied.
					if (buffer != null && _currentByteArray != null) 
						buffer[index] = _currentByteArray[_currentIndex];
				
					index++;
					_currentIndex++;
				}
			
				return size;
			}
			catch (Exception ex)
			{
				RaiseExceptionThrown(ex);
				return 0;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override async Task WriteAsync(byte[] buffer, int offset, int count)
		{
			if (!IsOpen)
				return;

			try
			{
				// At offset zero the caller's array goes out as is with count; otherwise the range
				// is copied so that the datagram starts at index 0.
				if (offset == 0)
					await SendAsync(buffer, count);
				else
				{
					byte[] data = new byte[count];
					int i = 0, j = offset;
					while (i < count)
					{
						data[i] = buffer[j];
						i++;
						j++;
					}
					await SendAsync(data, count);
				}
			}
			catch (Exception ex)
			{
				RaiseExceptionThrown(ex);
			}
		}

		protected abstract Task SendAsync(byte[] datagram, int bytes);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void EnqueueDatagram(byte[] datagram)
		{
			// Datagrams arriving while the connection is closed are dropped, not queued.
			if (datagram != null && IsOpen)
			{
				this._inputQueue.Enqueue(datagram);
				if (this.IsRaisedReceivedDataEvent)
					this.RaiseReceivedMavlinkData(new MavlinkDataEventArgs(datagram));
			}
		}
	}
}
