// Stand-in for a flight controller: this machine has no such device, so the SDK's jobs and the
// tests talk to this over the SDK's own connections (UdpConnection on 127.0.0.1). It speaks the
// SDK's MAVLink 1 framing and does only what the tests need: heartbeats, parameters, mission
// upload and download, command acknowledgements, log data, and any message a test sends.
using PrireRa.Communication;
using PrireRa.Protocols;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Stubs
{
    public sealed class FlightControllerStandIn : IDisposable
    {
        private readonly IConnection _connection;
        private readonly object _sendLock = new object();
        private readonly List<mavlink_mission_item_int_t> _incomingMission = new List<mavlink_mission_item_int_t>();
        private CancellationTokenSource _cts;
        private byte _sequence;
        private ushort _expectedMissionCount;

        public FlightControllerStandIn(IConnection connection, byte systemId = 1, byte componentId = 1)
        {
            _connection = connection;
            SystemId = systemId;
            ComponentId = componentId;
        }

        public byte SystemId { get; }

        public byte ComponentId { get; }

        /// <summary>The start byte of the frames it sends; it reads frames with this start byte or 0xFE.</summary>
        public byte StartByte { get; set; } = (byte)MAVLink.MAVLINK_STX.MAVLINK_STX_MAVLINK1;

        public ConcurrentDictionary<string, float> Parameters { get; } = new ConcurrentDictionary<string, float>();

        /// <summary>Parameters it neither sets nor reports: requests for them go unanswered.</summary>
        public ConcurrentDictionary<string, bool> SilentParameters { get; } = new ConcurrentDictionary<string, bool>();

        /// <summary>The mission it holds, as the last complete upload left it.</summary>
        public IReadOnlyList<mavlink_mission_item_int_t> Mission { get; private set; } = new mavlink_mission_item_int_t[0];

        public BlockingCollection<mavlink_command_long_t> Commands { get; } = new BlockingCollection<mavlink_command_long_t>();

        /// <summary>The logs it serves by id, in 90-byte LOG_DATA blocks.</summary>
        public ConcurrentDictionary<ushort, byte[]> Logs { get; } = new ConcurrentDictionary<ushort, byte[]>();

        /// <summary>Log blocks (offset / 90) lost on their first sending, as a lossy link loses them.</summary>
        public ConcurrentDictionary<uint, bool> LostLogBlocks { get; } = new ConcurrentDictionary<uint, bool>();

        /// <summary>Whether each answer's last log block arrives before the others, as a reordering link delivers it.</summary>
        public bool LastLogBlockFirst { get; set; }

        /// <summary>Every frame it accepted, as (message id, payload).</summary>
        public ConcurrentQueue<Tuple<byte, byte[]>> Received { get; } = new ConcurrentQueue<Tuple<byte, byte[]>>();

        public async Task StartAsync()
        {
            await _connection.OpenAsync().ConfigureAwait(false);
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            _ = Task.Run(() => ReadLoopAsync(token));
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // The heartbeat always carries these fixed values, and base_mode and
                    // custom_mode stay zero in this stub, unlike a real autopilot, whose heartbeat
                    // reports its current mode and state.
                    Send(new mavlink_heartbeat_t { type = (byte)MAV_TYPE.QUADROTOR, autopilot = (byte)MAV_AUTOPILOT.GENERIC, system_status = 4, mavlink_version = 3 });
                    try { await Task.Delay(1000, token).ConfigureAwait(false); } catch (TaskCanceledException) { }
                }
            });
        }

        public void Dispose()
        {
            _cts?.Cancel();
            _connection.Close();
        }

        private async Task ReadLoopAsync(CancellationToken token)
        {
            var frame = new byte[6 + 255 + 2];
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (await _connection.ReadAsync(frame, 0, 1, token).ConfigureAwait(false) == 0)
                    {
                        await Task.Delay(10).ConfigureAwait(false);
                        continue;
                    }
                    if (frame[0] != StartByte && frame[0] != (byte)MAVLink.MAVLINK_STX.MAVLINK_STX_MAVLINK1)
                        continue;
                    if (await _connection.ReadAsync(frame, 1, 5, token).ConfigureAwait(false) < 5)
                        continue;
                    int length = 6 + frame[1] + 2;
                    if (await _connection.ReadAsync(frame, 6, length - 6, token).ConfigureAwait(false) < length - 6)
                        continue;
                    ushort crc = MavlinkCRC.crc_accumulate(MAVLINK_MESSAGE_OLD_CRCS[frame[5]], MavlinkCRC.crc_calculate(frame, length - 2));
                    if (BitConverter.ToUInt16(frame, length - 2) != crc)
                        continue;
                    var payload = new byte[frame[1]];
                    Array.Copy(frame, 6, payload, 0, payload.Length);
                    Received.Enqueue(Tuple.Create(frame[5], payload));
                    Handle(frame[5], frame);
                }
                catch (Exception) when (token.IsCancellationRequested || !_connection.IsOpen)
                {
                    return;
                }
            }
        }

        private void Handle(byte messageId, byte[] frame)
        {
            // Messages without a case here get no answer in this stub, such as PARAM_REQUEST_LIST
            // and LOG_REQUEST_LIST, unlike a real flight controller, which answers them with its
            // parameter list or its log list.
            switch (messageId)
            {
                case MAVLINK_MSG_ID.PARAM_SET:
                    {
                        var set = MavlinkUtil.ByteArrayToStructure<mavlink_param_set_t>(frame, 6);
                        string name = ParamName(set.param_id);
                        if (SilentParameters.ContainsKey(name))
                            break;
                        // Any name is stored in this stub, even one it did not hold before, and
                        // the reply echoes the sender's param_type, whereas in the MAVLink
                        // parameter protocol a vehicle answers only for parameters it has,
                        // reporting their own type.
                        Parameters[name] = set.param_value;
                        SendParamValue(name, set.param_type);
                        break;
                    }
                case MAVLINK_MSG_ID.PARAM_REQUEST_READ:
                    {
                        var read = MavlinkUtil.ByteArrayToStructure<mavlink_param_request_read_t>(frame, 6);
                        string name = ParamName(read.param_id);
                        // The parameter is looked up by name alone and param_index is ignored in
                        // this stub, unlike the MAVLink parameter protocol, where an index other
                        // than -1 selects the parameter and the name is then ignored.
                        if (!SilentParameters.ContainsKey(name) && Parameters.ContainsKey(name))
                            SendParamValue(name, 9);
                        break;
                    }
                case MAVLINK_MSG_ID.MISSION_COUNT:
                    {
                        var count = MavlinkUtil.ByteArrayToStructure<mavlink_mission_count_t>(frame, 6);
                        _incomingMission.Clear();
                        _expectedMissionCount = count.count;
                        RequestNextItemOrAck();
                        break;
                    }
                case MAVLINK_MSG_ID.MISSION_ITEM:
                    {
                        var item = MavlinkUtil.ByteArrayToStructure<mavlink_mission_item_t>(frame, 6);
                        KeepItem(new mavlink_mission_item_int_t
                        {
                            param1 = item.param1, param2 = item.param2, param3 = item.param3, param4 = item.param4,
                            x = (int)Math.Round(item.x * 1e7), y = (int)Math.Round(item.y * 1e7), z = item.z,
                            seq = item.seq, command = item.command, frame = item.frame, current = item.current, autocontinue = item.autocontinue
                        });
                        break;
                    }
                case MAVLINK_MSG_ID.MISSION_ITEM_INT:
                    KeepItem(MavlinkUtil.ByteArrayToStructure<mavlink_mission_item_int_t>(frame, 6));
                    break;
                case MAVLINK_MSG_ID.MISSION_REQUEST_LIST:
                    Send(new mavlink_mission_count_t { count = (ushort)Mission.Count, target_system = frame[3], target_component = frame[4] });
                    break;
                case MAVLINK_MSG_ID.MISSION_REQUEST:
                case MAVLINK_MSG_ID.MISSION_REQUEST_INT:
                    {
                        var request = MavlinkUtil.ByteArrayToStructure<mavlink_mission_request_t>(frame, 6);
                        if (request.seq >= Mission.Count)
                            break;
                        var item = Mission[request.seq];
                        item.target_system = frame[3];
                        item.target_component = frame[4];
                        if (messageId == MAVLINK_MSG_ID.MISSION_REQUEST_INT)
                        {
                            Send(item);
                        }
                        else
                        {
                            Send(new mavlink_mission_item_t
                            {
                                param1 = item.param1, param2 = item.param2, param3 = item.param3, param4 = item.param4,
                                x = (float)(item.x / 1e7), y = (float)(item.y / 1e7), z = item.z,
                                seq = item.seq, command = item.command, target_system = item.target_system, target_component = item.target_component,
                                frame = item.frame, current = item.current, autocontinue = item.autocontinue
                            });
                        }
                        break;
                    }
                case mavlink_log_request_data_t.MAVLINK_MSG_ID:
                    {
                        var request = MavlinkUtil.ByteArrayToStructure<mavlink_log_request_data_t>(frame, 6);
                        if (!Logs.TryGetValue(request.id, out var log))
                            break;
                        long end = Math.Min(log.Length, (long)request.ofs + request.count);
                        var blocks = new List<uint>();
                        for (long ofs = request.ofs; ofs < end; ofs += 90)
                            blocks.Add((uint)ofs);
                        if (LastLogBlockFirst && blocks.Count > 1)
                        {
                            blocks.Insert(0, blocks[blocks.Count - 1]);
                            blocks.RemoveAt(blocks.Count - 1);
                        }
                        foreach (var ofs in blocks)
                        {
                            if (LostLogBlocks.TryRemove(ofs / 90, out _))
                                continue;
                            var data = new byte[90];
                            int count = (int)Math.Min(90, end - ofs);
                            Array.Copy(log, ofs, data, 0, count);
                            Send(new mavlink_log_data_t { ofs = ofs, id = request.id, count = (byte)count, data = data });
                        }
                        break;
                    }
                case MAVLINK_MSG_ID.COMMAND_LONG:
                    {
                        var command = MavlinkUtil.ByteArrayToStructure<mavlink_command_long_t>(frame, 6);
                        Commands.Add(command);
                        // Every COMMAND_LONG is acknowledged as accepted and nothing is carried
                        // out in this stub, unlike a real flight controller, which may reject a
                        // command or report that it failed.
                        Send(new mavlink_command_ack_t { command = command.command, result = (byte)MAV_RESULT.ACCEPTED });
                        break;
                    }
            }
        }

        private void KeepItem(mavlink_mission_item_int_t item)
        {
            if (item.seq != _incomingMission.Count || _incomingMission.Count >= _expectedMissionCount)
                return;
            _incomingMission.Add(item);
            RequestNextItemOrAck();
        }

        private void RequestNextItemOrAck()
        {
            if (_incomingMission.Count < _expectedMissionCount)
            {
                Send(new mavlink_mission_request_t { seq = (ushort)_incomingMission.Count });
                return;
            }
            Mission = _incomingMission.ToArray();
            Send(new mavlink_mission_ack_t { type = (byte)MAV_MISSION_RESULT.MAV_MISSION_ACCEPTED });
        }

        private void SendParamValue(string name, byte type)
        {
            var id = new byte[16];
            Encoding.ASCII.GetBytes(name, 0, Math.Min(16, name.Length), id, 0);
            Send(new mavlink_param_value_t
            {
                param_value = Parameters[name],
                param_count = (ushort)Parameters.Count,
                param_index = (ushort)new List<string>(Parameters.Keys).IndexOf(name),
                param_id = id,
                param_type = type
            });
        }

        private static string ParamName(byte[] id)
        {
            int end = Array.IndexOf(id, (byte)0);
            return Encoding.ASCII.GetString(id, 0, end < 0 ? id.Length : end);
        }

        /// <summary>Sends one message, framed as the SDK reads it.</summary>
        public void Send<T>(T message)
        {
            byte id = (byte)MavlinkUtil.GetPacketMsgId<T>();
            byte[] payload = MavlinkUtil.StructureToByteArray(message);
            var frame = new byte[6 + payload.Length + 2];
            lock (_sendLock)
            {
                frame[0] = StartByte;
                frame[1] = (byte)payload.Length;
                frame[2] = _sequence++;
                frame[3] = SystemId;
                frame[4] = ComponentId;
                frame[5] = id;
                payload.CopyTo(frame, 6);
                ushort crc = MavlinkCRC.crc_accumulate(MAVLINK_MESSAGE_OLD_CRCS[id], MavlinkCRC.crc_calculate(frame, 6 + payload.Length));
                frame[6 + payload.Length] = (byte)crc;
                frame[7 + payload.Length] = (byte)(crc >> 8);
                _connection.WriteAsync(frame, 0, frame.Length).Wait();
            }
        }
    }
}
