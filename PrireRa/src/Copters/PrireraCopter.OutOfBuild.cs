// Members of the PrireraCopter parts that stay out of the build (see README): the first versions
// of ConnectAsync(CancellationToken) (PrireraCopter.Commands; the build's copy is in
// PrireraCopter.Connection), SendPacketAsync and the Communication region
// (PrireraCopter.ParamsAndWaypoints; the build's copies are in PrireraCopter.ParamsAndWaypoints,
// .Connection and .PacketReading), and members that nothing calls: StartSendingHeartbeatsAsync,
// FetchUniqueIdAsync, DoLandGearCommandAsync, ParseFloatAsync, ParseFloatFromStringAsync,
// SendRCOverridesAsync and GetCurrentMissionIDAsync. They use another version's link engine and
// helpers, which exist nowhere in this code: Connection.IsResmoved/ReadBufferedBytes, ParseBytes,
// MAV.uid, commStreams, WaitFetchComm, UseUAC, DoCmdLongAsync, LDCOMM, API.Method,
// HeartbeatThreadRunningState, SendMessage, Get*SensorValue, Configuration.IsGimbalControlledByVr.
#pragma warning disable
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;
using TaskTools.Utilities;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using PrireRa.Defaults;
using PrireRa.Protocols;
using PrireRa.Protocols.MAVLink;
using PrireRa.Protocols.DroneProtocol;
using PrireRa.CommuOperations;
using static TaskTools.Utilities.MathUtil;
using TaskTools.GisModels;
using System.Xml.Linq;

namespace PrireRa.Copters
{
    public partial class PrireraCopter : UIOperationDispatcher
    {
        // PrireraCopter.Commands.cs
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ConnectAsync(CancellationToken token)
        {
            // Yielding first lets the caller's await return before the loops start. The per-second
            // packet counts are then cleared, and _commOK is set; both the reader loop and the
            // heartbeat loop test _commOK to keep running.
            await Task.Yield();
            packetspersecond.Clear();
            _commOK = true;
            #region StartConnectionThread
            // The token given to Task.Run only stops the loop from starting if it is already
            // cancelled. After that, the loop ends only when _commOK is cleared.
            _ = Task.Run(() =>
            {
                while (_commOK)
                {
                    try
                    {
                        if (!Connection.IsResmoved)
                        {
                            // Code locking the same instance waits for a whole pass of at most 263
                            // bytes.
                            lock (this)
                            {
                                int countbytes = this.Connection.ReadBufferedBytes;
                                // only need to process 263 bytes per call to Update()
                                if (countbytes > 263)
                                {
                                    // 263 is the 6 + 255 + 2 byte size of _readBuffer. A backlog
                                    // of 600 bytes is taken as 263, 263 and 74 bytes over three
                                    // passes.
                                    countbytes = 263;
                                }
                                int readcount = 0;
                                while (readcount < countbytes)
                                {
                                    byte data = (byte)Connection.ReadByte();
                                    readcount++;
                                    // With mavlinkversion 0 or 3, the first matching byte chooses
                                    // the framing. 85 sets version 1 with the MAVLINK1 start byte
                                    // as linkstate, and STX_OLD sets version 2. The check below
                                    // runs on that same byte, so the byte that set the framing is
                                    // also counted. From then on, only bytes equal to linkstate
                                    // are counted and handed to ParseBytes.
                                    if (mavlinkversion == 3 || mavlinkversion == 0)
                                    {
                                        if (MAV.mavlinkVersion == 0)
                                        {
                                            if (data == 85)
                                            {
                                                MAV.mavlinkVersion = 1;
                                                MAV.linkstate = (int)MAVLink.MAVLINK_STX.MAVLINK_STX_MAVLINK1;
                                            }
                                            if (data == (byte)MAVLink.MAVLINK_STX.MAVLINK_STX_OLD)
                                            {
                                                MAV.mavlinkVersion = 2;
                                                MAV.linkstate = (int)MAVLink.MAVLINK_STX.MAVLINK_STX_OLD;
                                            }
                                        }
                                        if (data == (byte)MAV.linkstate)
                                        {
                                            MAV.recvcount++;
                                            ParseBytes(data);
                                        }
                                    }
                                    else
                                    {
                                        // With mavlinkversion 2, only bytes equal to 85 are passed
                                        // on, and MAV.mavlinkVersion is set to 2 on each one.
                                        if (mavlinkversion == 2 && data == 85)
                                        {
                                            MAV.recvcount++;
                                            ParseBytes(data);
                                            MAV.mavlinkVersion = mavlinkversion;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    Task.Yield();
                }
            }, token);
            #endregion
            // Heartbeats start only after the reader loop is running. GetCopterDataAsync runs once
            // the heartbeat loop has been scheduled.
            await StartSendingHeartbeatsAsync(token);
            await GetCopterDataAsync();
        }

        /// <summary>
        /// 开始不停的发送心跳包
        /// </summary>
        public async Task StartSendingHeartbeatsAsync(CancellationToken token)
        {
            await Task.Yield();
            // Setting HeartbeatThreadRunningState to 0 arms the loop below. Any other value ends
            // the loop at its next check, as does clearing _commOK.
            HeartbeatThreadRunningState = 0;
            await Task.Yield();
            //这个进程一直发送
            _ = Task.Run(async () =>
            {
                while (_commOK == true && HeartbeatThreadRunningState == 0)
                {
                    // A removed connection reports CA_ACTIVE_DOWN through the API callback and
                    // ends this loop for good.
                    if (Connection.IsResmoved)
                    {
                        await API.Method.ConnectCallbackAsync(CommAPINotificationCode.CA_ACTIVE_DOWN, -1, 0);
                        return;
                    }

                    try
                    {
                        // Without a connection, the loop polls every 500 ms instead of every
                        // second.
                        if (Connection == null)
                        {
                            await Task.Delay(500);
                            continue;
                        }

                        if (Connection.IsOpen)
                        {
                            // A heartbeat goes out only when more than a second has passed since
                            // LastHeartBeatTime, so with the 1000 ms delay below that is about one
                            // per pass. It carries this copter's mavtype, an INVALID autopilot and
                            // mavlink_version 3.
                            if (_autoSendHeartbeat && (DateTime.Now - Connection.LastHeartBeatTime) > TimeSpan.FromSeconds(1))
                            {
                                mavlink_heartbeat_t htb = new mavlink_heartbeat_t
                                {
                                    type = (byte)mavtype,
                                    autopilot = (byte)MAVLink.MAV_AUTOPILOT.INVALID,
                                    mavlink_version = 3
                                };
                                await GeneratePacketAsync((byte)MAVLink.MAVLINK_MSG_ID.HEARTBEAT, htb);
                                Connection.LastHeartBeatTime = DateTime.Now;
                            }
                            if (_autoRequestData)
                            {
                                // While no parameter has arrived, the full list is requested again
                                // at most every 500 ms. With the one-second loop, that works out
                                // to once per pass.
                                if (MAV.param.Count == 0 && (DateTime.Now - Connection.LastParamRequestt) > TimeSpan.FromMilliseconds(500))
                                {
                                    //生成一个包 进行发送
                                    await GetParamsListAsync();
                                    Connection.LastParamRequestt = DateTime.Now;
                                }
                            }
                        }
                        else
                        {
                            // A closed link marks the remaining battery as -1.
                            MAV.cs.Battery_RemainingA = -1;
                        }

                    }
                    catch (Exception ex2)
                    {
                        Console.WriteLine(ex2);
                        Debug.WriteLine("Heartbeat send failed");
                    }
                    // This delay is outside the try, so cancelling the token throws out of the
                    // loop and ends the task.
                    await Task.Delay(1000, token);
                }
            }, token);
        }

        // PrireraCopter.ParamsAndWaypoints.cs
        /// <summary>
        /// Fetches the unique identifier async.
        /// </summary>
        /// <returns>Task&lt;System.String&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<string> FetchUniqueIdAsync()
        {
            // Requests AHRS_TRIM_X, then polls MAV.uid every 50 ms for up to 5 s.
            await GetParamCoreAsync("AHRS_TRIM_X");

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            while (MAV.uid == null && stopwatch.ElapsedMilliseconds < 5000)
            {
                await Task.Delay(50);
            }
            // If uid is still null, the stopwatch restarts and a second 5 s window begins. In that
            // window the parameter is requested again on each outer pass. The inner wait holds
            // only while the elapsed time is not Between 1000 and 5000.
            if (MAV.uid == null)
                stopwatch.Restart();
            while (MAV.uid == null && stopwatch.ElapsedMilliseconds < 5000)
            {
                await GetParamCoreAsync("AHRS_TRIM_X");

                while (MAV.uid == null && !stopwatch.ElapsedMilliseconds.Between(1000, 5000))
                {
                    await Task.Delay(50);
                }
            }

            // A uid that is still null after both windows raises a message and is returned as
            // null.
            if (MAV.uid == null)
                RaiseMessageCreated(T(@"Error msg: Invalid FlightController uid, cannot complete the unique drone identifier."));

            return MAV.uid;
        }

        /// <summary>
        /// Extends or retracts the landing gear.
        /// </summary>
        /// <param name="comm">The landing gear command.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task DoLandGearCommandAsync(LandGearCommand comm)
        {
            // Only RETRACT and EXTEND send anything; other LDCOMM values return without a command.
            // Both send MAV_CMD_AIRFRAME_CONFIGURATION through DoCmdLongAsync: RETRACT with {0},
            // EXTEND with 2500 and {50}.
            switch (comm.COMM)
            {
                case LDCOMM.RETRACT:
                    await DoCmdLongAsync(MAV_CMD.MAV_CMD_AIRFRAME_CONFIGURATION, new int[] { 0 });
                    break;
                case LDCOMM.EXTEND:
                    await DoCmdLongAsync(MAV_CMD.MAV_CMD_AIRFRAME_CONFIGURATION, 2500, new int[] { 50 });
                    break;
            }
        }

        /// <summary>
        /// Sends the packet async.
        /// </summary>
        /// <typeparam name="TMavlinkPacket">The type of the t mavlink packet.</typeparam>
        /// <param name="indata">The indata.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SendPacketAsync<TMavlinkPacket>(TMavlinkPacket indata)
        {
            byte[] data = MavlinkUtil.StructureToByteArray(indata);

            // The frame starts with 0xFD and the payload length. Index 4 holds 255 and index 5 the
            // component 240. The message id takes indices 6 to 8, and the payload starts at index
            // 10. Indices 2, 3 and 9 stay 0.
            byte mavlinkVersion2 = 0xFD;

            // The id is masked to 31 bits and only its low three bytes are kept, low byte first.
            // For example, id 300 becomes 0x2C, 0x01, 0x00.
            uint msgid = MavlinkUtil.GetPacketMsgId<TMavlinkPacket>() & (uint)0x7fffffff;

            // The array has room for a 10-byte header, the payload, two checksum bytes and one
            // byte that ends up holding the message's CRC extra value. A 9-byte payload gives 22
            // bytes.
            byte[] packet = new byte[data.Length + 12 + 1];
            packet[0] = mavlinkVersion2;
            packet[1] = (byte)data.Length;

            packet[4] = 255;
            packet[5] = 240;//compid==240 to avoid filter
            packet[6] = (byte)(msgid & 0xff);
            packet[7] = (byte)((msgid >> 8) & 0xff);
            packet[8] = (byte)((msgid >> 16) & 0xff);
            int i = 0;
            for (i = 0; i < data.Length; i++)
            {
                packet[i + 10] = data[i];
            }

            // This checksum covers the first data.Length + 10 bytes and is accumulated with the
            // CRC extra. It fills packet[i + 10] and packet[i + 11], where i equals data.Length
            // after the copy loop.
            ushort checksum = MavlinkCRC.crc_calculate(packet, data.Length + 10);
            checksum = MavlinkCRC.crc_accumulate(MAVLINK_MESSAGE_CRCS.MAVLINK_MESSAGE_CRCS_DATA[msgid], checksum);

            packet[i + 10] = (byte)(checksum & 0xFF);
            packet[i + 11] = (byte)(checksum >> 8);

            // checkout is a second checksum over the data.Length + 9 bytes after the start byte,
            // with no CRC extra accumulated. c2b holds its bytes in BitConverter's platform byte
            // order.
            byte[] checkbuffer = new byte[data.Length + 9];
            for (i = 0; i < data.Length + 9; i++)
            {
                checkbuffer[i] = packet[i + 1];
            }
            ushort checkout = MavlinkCRC.crc_calculate(checkbuffer, data.Length + 9);
            packet[data.Length + 12] = (byte)MAVLINK_MESSAGE_CRCS.MAVLINK_MESSAGE_CRCS_DATA[msgid];

            byte[] c2b = BitConverter.GetBytes(checkout);
            // WaitFetchComm runs before the stream is chosen. The write then happens under a lock
            // on commStreams[chosedcomm].
            WaitFetchComm();

            var indexInCoList = mEnbledCommos[chosedcomm].Item3;

            lock (commStreams[chosedcomm])
            {
                // Writing packet.Length - 3 bytes sends only the header and payload, 19 of 22
                // bytes for a 9-byte payload. The two bytes of c2b follow as the checksum. With
                // UseUAC, the stream index comes from mEnbledCommos[chosedcomm].Item3, and
                // commWriteDone brackets the write.
                if (UseUAC)
                {
                    commWriteDone[chosedcomm] = false;
                    commStreams[indexInCoList].Write(packet, 0, packet.Length - 3);
                    commStreams[indexInCoList].Write(c2b, 0, 2);
                    commWriteDone[chosedcomm] = true;
                }
                else
                {
                    commStreams[chosedcomm].Write(packet, 0, packet.Length - 3);
                    commStreams[chosedcomm].Write(c2b, 0, 2);
                }
            }
        }

        #region Communication

        /// <summary>
        /// Starts the communication.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void StartCommunication(CancellationToken token)
        {
            // Being async void, this returns to its caller at the first incomplete await, and the
            // caller cannot await the reading loop.
            await StartReadingPacketsAsync(token);
        }

        /// <summary>
        /// Starts the reading packets async.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task StartReadingPacketsAsync(CancellationToken token)
        {
            // Reading starts after a one-second delay. A cancelled token ends it there with an
            // exception.
            await Task.Delay(1000, token);

            // StartNew with an async lambda produces a Task<Task>. Awaiting readTask waits only
            // for the outer task, which completes at the lambda's first incomplete await, not when
            // the loop stops.
            var readTask = Task.Factory.StartNew(async () =>
            {
                while (!token.IsCancellationRequested && !UseUAC)
                {
                    try
                    {
                        // Any failure while reading or handling a frame is swallowed and followed
                        // by a 250 ms pause. The loop stops on cancellation or once UseUAC is set.
                        var packet = await ReadPacketAsync(token);
                        await HandlePacketAsync(packet);
                    }
                    catch
                    {
                        await Task.Delay(250);
                    }
                }
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            await readTask;
        }

        /// <summary>
        /// Reads the packet async.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<byte[]> ReadPacketAsync(CancellationToken token)
        {
            // Reads one byte at a time from the chosen stream into a 600-byte buffer. Bytes are
            // skipped until one equals 254. Then come the length byte, eight header bytes at
            // indices 2 to 9, and len payload bytes plus two checksum bytes from index 10. With
            // len 9, the frame fills indices 0 to 20.
            byte[] buffer = new byte[600];
            WaitFetchComm();

            byte[] data = { 0 };

            await Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested && !UseUAC)
                {
                    // chosedcomm is read again on every pass, so a change of stream takes effect
                    // at the next search for a start byte.
                    var indexInCoList = chosedcomm;
                    commStreams[indexInCoList].Read(data, 0, 1);
                    if (data[0] != 254)
                        continue;

                    buffer[0] = 254;

                    commStreams[indexInCoList].Read(data, 0, 1);
                    int len = data[0];
                    buffer[1] = data[0];

                    // flags, sequence, source ids and the three message id bytes
                    for (var i = 2; i < 10; i++)
                    {
                        commStreams[indexInCoList].Read(data, 0, 1);
                        buffer[i] = data[0];
                    }

                    // payload followed by the two checksum bytes
                    for (var j = 0; j < len + 2; j++)
                    {
                        commStreams[indexInCoList].Read(data, 0, 1);
                        buffer[10 + j] = data[0];
                    }
                    return;
                }
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            // If the token is cancelled or UseUAC is set before a start byte arrives, the buffer
            // comes back unfilled, with 0 at index 0.
            return buffer;
        }
        #endregion

        // PrireraCopter.DevicePacketsAndEventArgs.cs
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task<float?> ParseFloatAsync(string s)
        {
            // A string containing 零 yields 0 without sending anything. Otherwise the string is
            // sent, and after one second the pressure reading is sampled up to three times, 1.5 s
            // apart. The first value strictly between 7.5 and 13 is returned; failing that, null
            // comes back after about 5.5 s. A null reading fails both comparisons and counts as a
            // miss.
            return Task.Run(() =>
            {
                if (s.Contains("零"))
                {
                    return 0;
                }

                SendMessage(s);
                Thread.Sleep(1000);
                for (int i = 0; i < 3; i++)
                {
                    Thread.Sleep(1000);

                    Thread.Sleep(500);
                    float? value = GetPressureSensorValue();
                    if (value > 7.5 && value < 13)
                    {
                        return value;
                    }
                }

                return null;

                
            });
        }
        /// <summary>
        /// Works like ParseFloatAsync but samples airspeed. It runs three rounds, each a 1 s pause
        /// followed by up to three reads 500 ms apart, and accepts the first value strictly between
        /// 25 and 45. With no hit, it returns null after about 8.5 s.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task<float?> ParseFloatFromStringAsync(string s)
        {
            return Task.Run(() =>
            {
                if (s.Contains("零"))
                {
                    return 0;
                }

                SendMessage(s);
                Thread.Sleep(1000);
                for (int i = 0; i < 3; i++)
                {

                    Thread.Sleep(1000);

                    for (int j = 0; j < 3; j++)
                    {
                        Thread.Sleep(500);



                        float? value = GetAirSpeedSensorValue();
                        if (value > 25 && value < 45)
                        {
                            return value;
                        }
                    }


                }

                return null;
            });
        }
        #endregion

        // PrireraCopter.GimbalAndWaypoints.cs
		public async Task SendRCOverridesAsync(
			ushort? ch1 = null,
			ushort? ch2 = null,
			ushort? ch3 = null,
			ushort? ch4 = null,
			ushort? ch5 = null,
			ushort? ch6 = null,
			ushort? ch7 = null,
			ushort? ch8 = null
			)
		{
			// Each channel passed as an argument is sent as given. A channel left null takes its
			// current input chNin, or ChannelTrimValue when that input is 0. Channels 5 and 8 take
			// their input even when it is 0. Channel 7 is 0 whenever IsGimbalControlledByVr is
			// set.
			var req = new mavlink_rc_channels_override_t
			{
				target_component = compid,
				target_system = sysid,

				chan1_raw = (UInt16)(ch1 == null ? ((this.ch1in == 0) ? ChannelTrimValue : this.ch1in) : ch1),
				chan2_raw = (UInt16)(ch2 == null ? ((this.ch2in == 0) ? ChannelTrimValue : this.ch2in) : ch2),
				chan3_raw = (UInt16)(ch3 == null ? ((this.ch3in == 0) ? ChannelTrimValue : this.ch3in) : ch3),
				chan4_raw = (UInt16)(ch4 == null ? ((this.ch4in == 0) ? ChannelTrimValue : this.ch4in) : ch4),
				chan5_raw = (UInt16)(ch5 == null ? this.ch5in : ch5),
				chan6_raw = (UInt16)(ch6 == null ? ((this.ch6in == 0) ? ChannelTrimValue : this.ch6in) : ch6),
				chan7_raw = (UInt16)(Configuration.IsGimbalControlledByVr ? 0 : (ch7 == null ? ((this.ch7in == 0) ? ChannelTrimValue : this.ch7in) : ch7)),
				chan8_raw = (UInt16)(ch8 == null ? this.ch8in : ch8),
			};

			// chan_mask sets bit n - 1 for each channel passed, and also bit 6 when the gimbal is
			// controlled by VR. For example, ch1 = 1500 and ch3 = 1200 give mask 0b101, which is
			// 5.
			req.chan_mask = 0;
			if (ch1 != null)
				req.chan_mask |= (UInt16)(1 << 0);
			if (ch2 != null)
				req.chan_mask |= (UInt16)(1 << 1);
			if (ch3 != null)
				req.chan_mask |= (UInt16)(1 << 2);
			if (ch4 != null)
				req.chan_mask |= (UInt16)(1 << 3);
			if (ch5 != null)
				req.chan_mask |= (UInt16)(1 << 4);
			if (ch6 != null)
				req.chan_mask |= (UInt16)(1 << 5);
			if (Configuration.IsGimbalControlledByVr || ch7 != null)
				req.chan_mask |= (UInt16)(1 << 6);
			if (ch8 != null)
				req.chan_mask |= (UInt16)(1 << 7);

			await SendPacketAsync(req);
		}

        // PrireraCopter.LandingGearAndDatastreams.cs
        public async Task<string> GetCurrentMissionIDAsync()
        {
            // The four strings are handled concurrently by ParseFloatFromStringAsync. A single
            // null result makes the whole ID null.
            var tasks = new string[] { "ARHZ", "ARHY", "ARHX", "MSSN" }.Select(ParseFloatFromStringAsync).ToArray();
            await Task.WhenAll(tasks).ConfigureAwait(false);
            if (tasks.Any(t => t.Result == null)) return null;
            // The four floats' bytes, in BitConverter's byte order, fill the 16 bytes in array
            // order at index * 4 each. Guid then turns them into its default hyphenated string.
            byte[] bytes = new byte[16];
            int index = 0;
            foreach (var task in tasks)
            {
                Array.Copy(BitConverter.GetBytes(task.Result.Value), 0, bytes, index * 4, 4);
                index++;
            }
            string missionid = new Guid(bytes).ToString();
            return missionid;
        }
    }
}
