/*
 * Holds the state that log download and load-device handling share. Decoded LOG_ENTRY packets are
 * kept by id, and LOG_DATA packets are queued in arrival order. A byte count restarts about once a
 * second. Both analysers decode the payload starting at offset 6 of the received buffer.
 */
namespace PrireRa.Copters
{
  using PrireRa.Protocols;
  using static PrireRa.Protocols.MAVLink;
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Threading.Tasks;

  /// <summary>
  /// The log-download and load-device state of EHCopter.LogCompassAndCan.OtherVersion.cs that the kept
  /// log and CAN code (EHCopter.LogDownload.cs, EHCopter.CanDevices.cs) uses; the rest of that file
  /// stays out of the build.
  /// </summary>
  public partial class EHCopter
  {
    private DateTime _preReceivedDate;
    private int _preCount = 0;

    readonly ConcurrentQueue<mavlink_log_data_t> _queueLogData = new ConcurrentQueue<mavlink_log_data_t>();
    readonly ConcurrentDictionary<int, mavlink_log_entry_t> _mapLogEntry =
      new ConcurrentDictionary<int, mavlink_log_entry_t>();

    private void AnalyzeLogEntryPacket(byte[] buffer)
    {
      mavlink_log_entry_t o = MavlinkUtil.ByteArrayToStructure<mavlink_log_entry_t>(buffer, 6);

      // TryAdd keeps the first entry for an id, so a repeated LOG_ENTRY with the same id is
      // dropped.
      _mapLogEntry.TryAdd((int)o.id, o);
    }

    private void AnalyzeLogDataPacket(byte[] buffer)
    {
      mavlink_log_data_t o = MavlinkUtil.ByteArrayToStructure<mavlink_log_data_t>(buffer, 6);
      // Sums payload bytes since _preReceivedDate. Once a second or more has passed, the count and
      // the date both restart.
      _preCount += o.count;
      if ((DateTime.Now - _preReceivedDate).TotalSeconds >= 1)
      {
        _preReceivedDate = DateTime.Now;
        _preCount = 0;
      }
      _queueLogData.Enqueue(o);
    }

    int _retryGetVersion = 0;
    private Task _taskForGettingLoads;
    private readonly List<LoadDevice> _loadDevices = new List<LoadDevice>();

    private ushort _startNo;
    private ushort _endNo;
  }
}
