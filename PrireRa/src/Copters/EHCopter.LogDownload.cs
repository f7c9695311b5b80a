/*
 * Lists the logs stored on the copter and downloads one log over MAVLink into a file. GetLogList
 * asks for a summary entry covering numbers 0 to 65535, works out the range of log numbers from
 * it, then asks for each entry in turn. GetLogEntry resends a log list request and polls
 * _mapLogEntry until an entry under the expected key appears or three seconds pass. GetLog calls
 * GetLogInner, which streams LOG_DATA packets from _queueLogData into a MemoryStream in 90-byte
 * blocks, then re-requests missing runs, and finally sends LOG_REQUEST_END; GetLog then writes the
 * bytes to disk and can convert them.
 */
using PrireRa.Copters;
using PrireRa.Geography;
using static PrireRa.Protocols.MAVLink;
using MissionPlanner.Log;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace PrireRa.Copters
{
	public partial class EHCopter : CopterImplSharedPart
	{
		/// <summary>
		/// Returns an empty list when the summary gets no answer; a cancel or timeout inside the
		/// per-entry loop ends it early and returns the items gathered so far.
		/// </summary>
		public async Task<ICollection<LogFileListItem>> GetLogList(Action<LogFileListItem> gotItemCallback = null, CancellationTokenSource cts = null)
		{
			cts = cts ?? new CancellationTokenSource();
			List<LogFileListItem> items = new List<LogFileListItem>();
			_mapLogEntry.Clear();
			mavlink_log_entry_t? summary = await GetLogEntry(0, 65535, cts);
			if (!summary.HasValue)
			{
				return items;
			}
			mavlink_log_entry_t value = summary.GetValueOrDefault();
			try
			{
				_mapLogEntry.Clear();
				// Example: last_log_num 12 and num_logs 5 give first 8 and last 12, so five
				// entries are requested; num_logs 0 makes first exceed last and the loop never
				// runs.
				ushort first = (ushort)(value.last_log_num - value.num_logs + 1);
				ushort last = value.last_log_num;
				for (ushort no = first; no <= last; no++)
				{
					mavlink_log_entry_t? entry = await GetLogEntry(no, no, cts);
					if (entry.HasValue)
					{
						mavlink_log_entry_t log = entry.GetValueOrDefault();
						LogFileListItem item = new LogFileListItem
						{
							timeUtc = log.time_utc,
							TimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(log.time_utc).ToLocalTime(),
							Id = log.id,
							LastLogNum = log.last_log_num,
							NumOflogs = log.num_logs,
							Size = log.size
						};
						// The callback sees each item as soon as it is built, so a caller can show
						// entries before the whole list is done.
						gotItemCallback?.Invoke(item);
						items.Add(item);
					}
				}
			}
			catch (TaskCanceledException)
			{
			}
			catch (TimeoutException)
			{
			}
			return items;
		}

		public async Task<LogFileListItem> GetLatestLogEntry(CancellationTokenSource cts = null)
		{
			cts = cts ?? new CancellationTokenSource();
			// Uses 10000 as both start and end, so a result comes back only if an entry keyed
			// 10000 appears in _mapLogEntry within three seconds; otherwise the method returns
			// null.
			mavlink_log_entry_t? result2 = await GetLogEntry(10000, 10000, cts);
			if (result2.HasValue)
			{
				return new LogFileListItem
				{
					timeUtc = result2.Value.time_utc,
					TimeUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(result2.Value.time_utc).ToLocalTime(),
					Id = result2.Value.id,
					LastLogNum = result2.Value.last_log_num,
					NumOflogs = result2.Value.num_logs,
					Size = result2.Value.size
				};
			}
			return null;
		}

		/// <summary>
		/// Returns the saved path, or null when the download was cancelled or an
		/// InvalidOperationException occurred; a TimeoutException from GetLogInner reaches the
		/// caller.
		/// </summary>
		public async Task<string> GetLog(LogFileListItem item, string savePath, string saveName = null, bool bConverToLog = false, CancellationTokenSource cts = null)
		{
			string result = null;
			try
			{
				cts = cts ?? new CancellationTokenSource();
				using (MemoryStream ms = await GetLogInner(item, cts))
				{
					if (!cts.IsCancellationRequested)
					{
						string path = savePath;
						// The default name uses DateTime.Now in a fixed digits-only format, so no
						// culture can put separators or colons into the file name.
						string path2 = (string.IsNullOrEmpty(saveName) ? string.Format("{0:yyyyMMddHHmmss}_{1}", DateTime.Now, item.Id) : saveName);
						string fileName = Path.Combine(path, path2);
						// saveName may contain subfolders, so the parent of the final path is
						// created rather than savePath alone.
						Directory.CreateDirectory(Path.GetDirectoryName(fileName));
						using (BinaryWriter binaryWriter = new BinaryWriter(File.Create(fileName)))
						{
							binaryWriter.Write(ms.ToArray());
						}
						if (bConverToLog)
						{
							// The converted text is written beside the binary with ".log"
							// appended, and the returned path still names the binary file.
							await BinaryLog.ConvertBin(fileName, fileName + ".log", cts);
						}
						result = fileName;
					}
				}
			}
			catch (InvalidOperationException)
			{
			}
			return result;
		}

		/// <summary>
		/// Long arithmetic keeps ofs plus count from wrapping. Example: Size 1000, ofs 990, count
		/// 90 gives 1080, so the packet is rejected.
		/// </summary>
		private static bool IsLogDataInRange(mavlink_log_data_t data, LogFileListItem item)
		{
			return data.data != null
				&& data.count <= data.data.Length
				&& (long)data.ofs + (long)data.count <= (long)item.Size;
		}

		private async Task<mavlink_log_entry_t?> GetLogEntry(ushort startno, ushort endno, CancellationTokenSource cts)
		{
			_startNo = startno;
			_endNo = endno;
			DateTime timeout = DateTime.Now.AddMilliseconds(3000.0);
			mavlink_log_request_list_t request = new mavlink_log_request_list_t
			{
				target_component = _internalCopter.compid,
				target_system = _internalCopter.sysid,
				start = startno,
				end = endno
			};
			while (true)
			{
				await _internalCopter.GeneratePacketAsync(mavlink_log_request_list_t.MAVLINK_MSG_ID, request);
				await Task.Delay(200, cts.Token);
				// The full-range summary request is looked up under key 1; every other request is
				// looked up under its start number.
				ushort key = ((startno == 0 && endno == ushort.MaxValue) ? ((ushort)1) : startno);
				mavlink_log_entry_t value;
				if (_mapLogEntry.TryGetValue(key, out value))
				{
					return value;
				}
				if (DateTime.Now > timeout)
				{
					return null;
				}
				await Task.Delay(50, cts.Token);
			}
		}

		/// <summary>
		/// The first loop asks for the whole log from offset 0 and takes packets in any order; the
		/// second loop fills gaps. blockCount rounds up, so Size 1000 gives 11 full blocks plus one
		/// partial block, 12 in all.
		/// </summary>
		private async Task<MemoryStream> GetLogInner(LogFileListItem item, CancellationTokenSource cts)
		{
			item.Offset = 0u;
			MemoryStream ms = new MemoryStream();
			Dictionary<uint, uint> receivedBlocks = new Dictionary<uint, uint>();
			long blockCount = (long)(item.Size / 90) + ((item.Size % 90 == 0) ? 0 : 1);
			uint offset = 0u;
			uint bytesPerSecond = 0u;
			uint nextBlock = 0u;
			DateTime lastSecond = DateTime.Now;
			mavlink_log_request_data_t request = new mavlink_log_request_data_t
			{
				target_component = _internalCopter.compid,
				target_system = _internalCopter.sysid,
				id = item.Id,
				ofs = offset,
				count = uint.MaxValue
			};
			ConcurrentQueueHelper.Clear(_queueLogData);
			DateTime lastReceived = DateTime.Now.AddSeconds(-1.0);
			int retries = 4;
			try
			{
				while (true)
				{
					if (lastReceived.AddMilliseconds(3000.0) <= DateTime.Now)
					{
						// With retries at 4 the request is sent four times; on the fifth silent
						// three-second period a TimeoutException is thrown.
						if (retries-- <= 0)
						{
							throw new TimeoutException("repair log timeout.");
						}
						await _internalCopter.GeneratePacketAsync(mavlink_log_request_data_t.MAVLINK_MSG_ID, request);
						lastReceived = DateTime.Now;
						continue;
					}
					mavlink_log_data_t data;
					if (!_queueLogData.IsEmpty && _queueLogData.TryDequeue(out data))
					{
						if (data.id != item.Id || !IsLogDataInRange(data, item))
						{
							continue;
						}
						lastReceived = DateTime.Now;
						bytesPerSecond += data.count;
						uint block = data.ofs / 90;
						// The dictionary works as a set, and its Count gives the number of
						// distinct blocks held.
						receivedBlocks[block] = 1u;
						// nextBlock only moves on when a block follows directly after a held
						// previous one, so it marks where the gap scan below starts.
						if (block == nextBlock + 1 && receivedBlocks.ContainsKey(nextBlock))
						{
							nextBlock++;
						}
						// Writing at the packet's own offset lets packets arrive out of order;
						// seeking past the end leaves zero bytes in the gap until that block
						// arrives.
						ms.Seek(data.ofs, SeekOrigin.Begin);
						ms.Write(data.data, 0, (int)data.count);
						request.ofs = data.ofs + data.count;
						if (lastSecond.Second != DateTime.Now.Second)
						{
							// Progress is refreshed once per wall-clock second and counts whole
							// blocks, so it can run up to 89 bytes past Size.
							item.Offset = (uint)(receivedBlocks.Count * 90);
							item.Bps = bytesPerSecond;
							lastSecond = DateTime.Now;
							bytesPerSecond = 0u;
						}
						// A packet shorter than one block is taken as the end of the log.
						if (data.count < 90)
						{
							break;
						}
					}
					else
					{
						if (cts.IsCancellationRequested)
						{
							throw new TaskCanceledException();
						}
						await Task.Delay(10, cts.Token);
					}
					if (lastReceived.AddMilliseconds(5000.0) < DateTime.Now)
					{
						break;
					}
				}
				// Packets left in the queue are written and marked as received.
				mavlink_log_data_t pending;
				while (_queueLogData.TryDequeue(out pending))
				{
					if (pending.id == item.Id && IsLogDataInRange(pending, item))
					{
						receivedBlocks[pending.ofs / 90] = 1u;
						ms.Seek(pending.ofs, SeekOrigin.Begin);
						ms.Write(pending.data, 0, (int)pending.count);
					}
				}
				lastReceived = DateTime.Now;
				// Runs until every block index has been seen at least once.
				while (receivedBlocks.Count < blockCount)
				{
					if (lastReceived.AddMilliseconds(200.0) <= DateTime.Now)
					{
						bool dataArrived = false;
						// Finds the first missing block from nextBlock onward and widens the
						// request over the missing blocks that follow. Example: blocks 5 to 7
						// missing and 8 held give ofs 450 and count 270.
						for (uint block = nextBlock; block < blockCount; block++)
						{
							if (receivedBlocks.ContainsKey(block))
							{
								continue;
							}
							uint count = 90u;
							uint next = block + 1;
							while (!receivedBlocks.ContainsKey(next) && next < blockCount)
							{
								count += 90;
								next++;
								cts.Token.ThrowIfCancellationRequested();
								// If a packet arrives during the scan, the request is skipped so
								// the queue is drained first.
								if (!_queueLogData.IsEmpty)
								{
									dataArrived = true;
									break;
								}
							}
							if (!dataArrived)
							{
								nextBlock = block;
								request.ofs = block * 90;
								request.count = count;
								await _internalCopter.GeneratePacketAsync(mavlink_log_request_data_t.MAVLINK_MSG_ID, request);
								lastReceived = DateTime.Now;
							}
							// Only the first missing run is requested per pass; later runs wait
							// for the next 200 ms pause.
							break;
						}
					}
					mavlink_log_data_t data;
					if (!_queueLogData.IsEmpty && _queueLogData.TryDequeue(out data))
					{
						if (data.id != item.Id || !IsLogDataInRange(data, item))
						{
							continue;
						}
						lastReceived = DateTime.Now;
						bytesPerSecond += data.count;
						uint key = data.ofs / 90;
						// Duplicate blocks are dropped without rewriting the stream.
						if (!receivedBlocks.ContainsKey(key))
						{
							receivedBlocks[key] = 1u;
							ms.Seek(data.ofs, SeekOrigin.Begin);
							ms.Write(data.data, 0, (int)data.count);
							request.ofs = data.ofs + data.count;
							if (lastSecond.Second != DateTime.Now.Second)
							{
								item.Offset = (uint)(receivedBlocks.Count * 90);
								item.Bps = bytesPerSecond;
								lastSecond = DateTime.Now;
								bytesPerSecond = 0u;
							}
							if (receivedBlocks.ContainsKey(key + 1))
							{
								// When the next block is already held, this forces an immediate
								// rescan for the following gap.
								lastReceived = DateTime.MinValue;
							}
						}
						continue;
					}
					if (cts.IsCancellationRequested)
					{
						throw new TaskCanceledException();
					}
					if (!IsAbsolutelyConnected)
					{
						await Task.Delay(10, cts.Token);
					}
				}
				return ms;
			}
			catch (TaskCanceledException)
			{
				// The partial stream is returned on cancel; GetLog sees the cancelled token and
				// does not save it.
				return ms;
			}
			finally
			{
				// Runs on every exit, including timeout and cancel, so the copter is told to stop
				// sending log data.
				await _internalCopter.GeneratePacketAsync(mavlink_log_request_end_t.MAVLINK_MSG_ID, new mavlink_log_request_end_t
				{
					target_component = _internalCopter.compid,
					target_system = _internalCopter.sysid
				});
			}
		}
	}
}
