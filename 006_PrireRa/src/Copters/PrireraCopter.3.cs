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
        /// <summary>
        /// Raised when connection with UAV lost or closed.
        /// </summary>
        public event EventHandler ConnectionBroken
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free subscribe. Combine builds a new delegate from the snapshot, and
                // CompareExchange installs it only if the field still holds that snapshot.
                // Otherwise another thread changed the field, and the loop retries with the newer
                // value, so no concurrent add or remove is lost.
                EventHandler originalHandler = aig;
                EventHandler assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aig, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Lock-free unsubscribe, using the same compare-and-retry loop as add. Removing a
                // handler that was never added leaves the list unchanged.
                EventHandler originalHandler = aig;
                EventHandler assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aig, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }
        }

        /// <summary>
        /// Occur when error packet received.
        /// </summary>
        public event ErrorDataEventHandle ErrorDataEvent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Same compare-and-retry pattern as ConnectionBroken, here on aih.
                ErrorDataEventHandle originalHandler = aih;
                ErrorDataEventHandle assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    ErrorDataEventHandle newHandler = (ErrorDataEventHandle)Delegate.Combine(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aih, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                ErrorDataEventHandle originalHandler = aih;
                ErrorDataEventHandle assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    ErrorDataEventHandle newHandler = (ErrorDataEventHandle)Delegate.Remove(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aih, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }
        }

        /// <summary>
        /// Occur when logdata packet received.
        /// </summary>
        public event GetLogData GetLogDataEvent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Same compare-and-retry pattern as ConnectionBroken, here on aii.
                GetLogData originalHandler = aii;
                GetLogData assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    GetLogData newHandler = (GetLogData)Delegate.Combine(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aii, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                GetLogData originalHandler = aii;
                GetLogData assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    GetLogData newHandler = (GetLogData)Delegate.Remove(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aii, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }
        }

        /// <summary>
        /// Raised when PrireraCopter class outputs a String message.
        /// </summary>
        public event EventHandler<MessageCreatedEventArgs> MessageCreated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Same compare-and-retry pattern as ConnectionBroken, here on aij.
                EventHandler<MessageCreatedEventArgs> originalHandler = aij;
                EventHandler<MessageCreatedEventArgs> assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    EventHandler<MessageCreatedEventArgs> newHandler = (EventHandler<MessageCreatedEventArgs>)Delegate.Combine(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aij, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                EventHandler<MessageCreatedEventArgs> originalHandler = aij;
                EventHandler<MessageCreatedEventArgs> assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    EventHandler<MessageCreatedEventArgs> newHandler = (EventHandler<MessageCreatedEventArgs>)Delegate.Remove(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aij, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }
        }

        /// <summary>
        /// Raised when a new packet is handled.
        /// </summary>
        public event EventHandler<PacketReceivedEventArgs> PacketHandled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Same compare-and-retry pattern as ConnectionBroken, here on aik.
                EventHandler<PacketReceivedEventArgs> originalHandler = aik;
                EventHandler<PacketReceivedEventArgs> assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    EventHandler<PacketReceivedEventArgs> newHandler = (EventHandler<PacketReceivedEventArgs>)Delegate.Combine(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aik, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                EventHandler<PacketReceivedEventArgs> originalHandler = aik;
                EventHandler<PacketReceivedEventArgs> assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    EventHandler<PacketReceivedEventArgs> newHandler = (EventHandler<PacketReceivedEventArgs>)Delegate.Remove(assumedHandler, value);
                    originalHandler = Interlocked.CompareExchange(ref aik, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }
        }

        /// <summary>
        /// Sets the waypoint at the given index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetWPAsync(Locationwp loc, ushort index, MAV_FRAME frame, byte current = 0, byte autoContinue = 0)
        {
            var packet2 = new mavlink_mission_item_int_t();

            packet2.target_system = sysid;
            packet2.target_component = 1;
            packet2.seq = index;
            packet2.command = 16; // MAV_CMD_NAV_WAYPOINT
            packet2.param1 = 0;
            packet2.param2 = 0;
            packet2.param3 = 0;
            packet2.param4 = 0;
            // Degrees are scaled by 1e7 into integers. For example, 47.3977419 becomes 473977419,
            // and the fractional rest is truncated toward zero. ±180 degrees scales to ±1.8e9,
            // which still fits in an int.
            packet2.x = (int)(loc.lat * 1.0e7);
            packet2.y = (int)(loc.lng * 1.0e7);
            // Altitude is sent as a float in whatever frame is given and is not scaled.
            packet2.z = (float)(loc.alt);
            packet2.frame = (byte)frame;
            packet2.current = current;
            packet2.autocontinue = autoContinue;

            await SendPacketAsync<mavlink_mission_item_int_t>(packet2);
        }

        /// <summary>
        /// RC channel override.
        /// Values can be zero for no change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetChannelsAsync(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null, ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null)
        {
            var pack = new mavlink_rc_channels_override_t();
            pack.chan1_raw = ch1 ?? 0;
            pack.chan2_raw = ch2 ?? 0;
            pack.chan3_raw = ch3 ?? 0;
            pack.chan4_raw = ch4 ?? 0;
            pack.chan5_raw = ch5 ?? 0;
            pack.chan6_raw = ch6 ?? 0;
            pack.chan7_raw = ch7 ?? 0;
            pack.chan8_raw = ch8 ?? 0;
            pack.target_system = sysid;
            pack.target_component = 1;

            await SendPacketAsync<mavlink_rc_channels_override_t>(pack);
        }

        /// <summary>
        /// Gets the param async.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
        /// <returns>Task&lt;System.Single&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<float> GetParamAsync(string paramName, int millisecondsTimeout = -1)
        {
            var mp = await _GetParamAsync(paramName, millisecondsTimeout);
            return mp.value;
        }

        /// <summary>
        /// Fetches the unique identifier async.
        /// </summary>
        /// <returns>Task&lt;System.String&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<string> FetchUniqueIdAsync()
        {
            await _GetParamAsync("AHRS_TRIM_X");

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // The first parameter request is expected to fill MAV.uid as a side effect. It is
            // polled every 50 ms for up to 5 seconds.
            while (MAV.uid == null && stopwatch.ElapsedMilliseconds < 5000)
            {
                await Task.Delay(50);
            }
            // If there is still no uid, the timer restarts and the request is resent, with at most
            // another 5 seconds of waiting.
            if (MAV.uid == null)
                stopwatch.Restart();
            while (MAV.uid == null && stopwatch.ElapsedMilliseconds < 5000)
            {
                await _GetParamAsync("AHRS_TRIM_X");

                while (MAV.uid == null && !stopwatch.ElapsedMilliseconds.Between(1000, 5000))
                {
                    await Task.Delay(50);
                }
            }

            // On timeout, the user is told and null is returned.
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
            switch (comm.COMM)
            {
                case LDCOMM.RETRACT:
                    // Retract sends a single parameter of 0.
                    await DoCmdLongAsync(MAV_CMD.MAV_CMD_AIRFRAME_CONFIGURATION, new int[] { 0 });
                    break;
                case LDCOMM.EXTEND:
                    // Extend passes 2500 along with a parameter of 50 to the long-command helper.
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
            // Frame layout built below: byte 0 is the start marker, byte 1 the payload length,
            // bytes 4 and 5 the sender ids, bytes 6 to 8 the 24-bit message id, and the payload
            // from byte 10. The buffer is 13 bytes longer than the payload: 10 header bytes, 2
            // checksum bytes and 1 byte for the message CRC extra.
            byte[] data = MavlinkUtil.StructureToByteArray(indata);

            byte mavlinkVersion2 = 0xFD;

            // Only the low three bytes of the id are put in the header. For example, id 0x01020304
            // masks to 0x01020304 and the header gets 0x04, 0x03, 0x02.
            uint msgid = MavlinkUtil.GetPacketMsgId<TMavlinkPacket>() & (uint)0x7fffffff;

            byte[] packet = new byte[data.Length + 12 + 1];
            packet[0] = mavlinkVersion2;
            packet[1] = (byte)data.Length;

            // Bytes 2, 3 and 9 stay zero from the array allocation.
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

            // This checksum covers bytes 0 to 9 plus the payload and then folds in the per-message
            // CRC extra. It is stored at packet[len+10..len+11], but those bytes fall in the last
            // three, which the writes below leave out.
            ushort checksum = MavlinkCRC.crc_calculate(packet, data.Length + 10);
            checksum = MavlinkCRC.crc_accumulate(MAVLINK_MESSAGE_CRCS.MAVLINK_MESSAGE_CRCS_DATA[msgid], checksum);

            packet[i + 10] = (byte)(checksum & 0xFF);
            packet[i + 11] = (byte)(checksum >> 8);

            // The checksum that is actually sent covers bytes 1 through len+9, so the start marker
            // is excluded and the CRC extra is not folded in. For an 8-byte payload that is 17
            // bytes.
            byte[] checkbuffer = new byte[data.Length + 9];
            for (i = 0; i < data.Length + 9; i++)
            {
                checkbuffer[i] = packet[i + 1];
            }
            ushort checkout = MavlinkCRC.crc_calculate(checkbuffer, data.Length + 9);
            packet[data.Length + 12] = (byte)MAVLINK_MESSAGE_CRCS.MAVLINK_MESSAGE_CRCS_DATA[msgid];

            // BitConverter uses machine byte order, so on a little-endian host the low byte goes
            // first.
            byte[] c2b = BitConverter.GetBytes(checkout);
            // Blocks until a link is chosen, so chosedcomm and mEnbledCommos are valid for the
            // writes below.
            WaitFetchComm();

            var indexInCoList = mEnbledCommos[chosedcomm].Item3;

            // The header plus payload and the two checksum bytes are written in two calls under
            // one lock, so frames from concurrent senders cannot interleave on the stream.
            lock (commStreams[chosedcomm])
            {
                if (UseUAC)
                {
                    // commWriteDone stays false while a UAC write is in progress, so other code
                    // can tell that a frame is partly written.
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

        /// <summary>
        /// Requests the datastream async.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="hzrate">The hzrate.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task RequestDatastreamAsync(MAV_DATA_STREAM id, byte hzrate)
        {
            await _RequestDatastreamAsync(id, hzrate);
        }

        /// <summary>
        /// Stops the datastream async.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="hzrate">The hzrate.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task StopDatastreamAsync(MAV_DATA_STREAM id, byte hzrate)
        {
            await _StopDatastreamAsync(id, hzrate);
        }

        /// <summary>
        /// Sets the param async.
        /// </summary>
        /// <param name="paramname">The paramname.</param>
        /// <param name="value">The value.</param>
        /// <returns>Task.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetParamAsync(string paramname, float value)
        {
            await _SetParamAsync(paramname, value);
        }

        /// <summary>
        /// Sets the param2 async.
        /// </summary>
        /// <param name="paramname">The paramname.</param>
        /// <param name="value">The value.</param>
        /// <returns>Task.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetParam2Async(string paramname, float value)
        {
            // A timeout of 0 is passed, unlike SetParamAsync, which uses the default of
            // _SetParamAsync.
            await _SetParamAsync(paramname, value, 0);
        }

        /// <summary>
        /// Sets the param3 async.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="paramValue">The parameter value.</param>
        /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
        /// <returns>Task.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetParam3Async(string paramName, float paramValue, int millisecondsTimeout = -1)
        {
            // The same value is sent twice, 500 ms apart, so the second send can make up for a
            // lost first request. This takes at least 500 ms.
            await _SetParamAsync(paramName, paramValue, millisecondsTimeout);
            await Task.Delay(500);
            await _SetParamAsync(paramName, paramValue, millisecondsTimeout);
        }

        /// <summary>
        /// Sets the mode async.
        /// </summary>
        /// <param name="modein">The modein.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetModeAsync(ac2modes modein)
        {
            await Task.Run(() =>
            {
                var packet = new mavlink_set_mode_t();

                // A false result was already reported inside TranslateMode for the helicopter and
                // string overloads, so the message may appear twice there.
                if (TranslateMode(modein, ref packet))
                    _SetMode(packet);
                else
                    RaiseMessageCreated(T(@"Cannot translate mode: ") + modein);
            });
        }

        /// <summary>
        /// Sets the mode async.
        /// </summary>
        /// <param name="modein">The modein.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task SetModeAsync(Ac2modesForFixedWing modein)
        {
            await Task.Run(() =>
            {
                var packet = new mavlink_set_mode_t();

                if (TranslateMode(modein, ref packet))
                    _SetMode(packet);
                else
                    RaiseMessageCreated(T(@"Cannot translate mode: ") + modein);
            });
        }

        /// <summary>
        /// Sets the mode asynchronous.
        /// </summary>
        /// <param name="modein">The mode in.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task SetModeAsync(Ac2modesForHelicopter modein)
        {
            await Task.Run(() =>
            {
                var packet = new mavlink_set_mode_t();

                if (TranslateMode(modein, ref packet))
                    _SetMode(packet);
                else
                    RaiseMessageCreated(T(@"Cannot translate mode: ") + modein);
            });
        }

        /// <summary>
        /// Sets the mode async.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="base_mode">The base_mode.</param>
        /// <returns>Task.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetModeAsync(mavlink_set_mode_t mode, MAV_MODE_FLAG base_mode = 0)
        {
            // base_mode is not used. The packet is sent exactly as given.
            await SendPacketAsync<mavlink_set_mode_t>(mode);
        }

        /// <summary>
        /// Translates the mode.
        /// </summary>
        /// <param name="modein">The modein.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]

        public bool TranslateMode(ac2modes modein, ref mavlink_set_mode_t mode)
        {
            var oper = (ac2modes)modein;
            mode.target_system = sysid;
            // 0x01 is the MAVLink custom-mode-enabled flag, so the autopilot reads custom_mode as
            // the mode number.
            mode.base_mode = 0x01;
            // The enum value is sent unchanged as the mode number, and every value is accepted.
            mode.custom_mode = (uint)oper;
            return true;
        }

        /// <summary>
        /// Translates the mode.
        /// </summary>
        /// <param name="modein">The modein.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool TranslateMode(Ac2modesForFixedWing modein, ref mavlink_set_mode_t mode)
        {
            mode.target_system = sysid;
            mode.base_mode = 0x01;
            mode.custom_mode = (uint)modein;
            return true;
        }

        /// <summary>
        /// Translates the mode.
        /// </summary>
        /// <param name="modein">The in.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool TranslateMode(Ac2modesForHelicopter modein, ref mavlink_set_mode_t mode)
        {
            // Only values 0 to 20 are sent. Anything else is reported, and false is returned with
            // the packet left untouched.
            if ((int)modein >= 0 && (int)modein <= 20)
            {
                mode.target_system = sysid;
                mode.base_mode = 0x01;
                mode.custom_mode = (uint)modein;
            }
            else
            {
                RaiseMessageCreated(T(@"Cannot translate mode: ") + modein.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Translates the mode.
        /// </summary>
        /// <param name="modein">The modein.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TranslateMode(string modein, ref mavlink_set_mode_t mode)
        {
            mode.target_system = sysid;

            // The name is upper-cased before lookup, so matching ignores case.
            int val = EnumTranslator.GetValue<ac2modes>(modein.ToUpper());

            // Only these mode numbers are accepted. 4 and anything above 10 are refused.
            if (new[] { 0, 1, 2, 3, 5, 6, 7, 8, 9, 10 }.Contains(val))
            {
                mode.base_mode = 0x01;
                mode.custom_mode = (uint)val;
            }
            else
            {
                RaiseMessageCreated(T(@"Cannot translate mode: ") + modein);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the wps async.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task GetWPsAsync()
        {
            var pack = new mavlink_mission_request_list_t();
            pack.target_system = sysid;
            pack.target_component = 1;
            await SendPacketAsync<mavlink_mission_request_list_t>(pack);
        }

        /// <summary>
        /// Gets the wp async.
        /// </summary>
        /// <param name="index">The index.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task GetWPAsync(ushort index)
        {
            var pack = new mavlink_mission_request_int_t();
            pack.target_system = sysid;
            pack.target_component = 1;
            pack.seq = index;
            await SendPacketAsync<mavlink_mission_request_int_t>(pack);
        }

        /// <summary>
        /// Sets the wp total async.
        /// </summary>
        /// <param name="wp_total">The wp_total.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetWPTotalAsync(ushort wp_total)
        {
            var pack = new mavlink_mission_count_t();
            pack.target_system = sysid;
            pack.target_component = 1;
            pack.count = wp_total;
            await SendPacketAsync<mavlink_mission_count_t>(pack);
        }

        /// <summary>
        /// Writes the wp async.
        /// </summary>
        /// <param name="loc">The loc.</param>
        /// <param name="index">The index.</param>
        /// <param name="frame">The frame.</param>
        /// <param name="current">The current.</param>
        /// <param name="autocontinue">The autocontinue.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task WriteWPAsync(Locationwp loc, ushort index, MAV_FRAME frame, byte current = 0, byte autocontinue = 1)
        {
            var packet2 = new mavlink_mission_item_int_t();

            packet2.target_system = sysid;
            packet2.target_component = 1;
            packet2.seq = index;
            packet2.command = 16; // MAV_CMD_NAV_WAYPOINT
            packet2.param1 = 0;
            packet2.param2 = 0;
            packet2.param3 = 0;
            packet2.param4 = 0;
            // Same 1e7 scaling as in SetWPAsync, for example -122.0840575 becomes -1220840575.
            packet2.x = (int)(loc.lat * 1.0e7);
            packet2.y = (int)(loc.lng * 1.0e7);
            packet2.z = (float)(loc.alt);
            packet2.frame = (byte)frame;
            packet2.current = current;
            // Unlike SetWPAsync, autocontinue defaults to 1 here.
            packet2.autocontinue = autocontinue;

            await SendPacketAsync<mavlink_mission_item_int_t>(packet2);
        }

        /// <summary>
        /// Sets the sensor offsets async.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> SetSensorOffsetsAsync(Sensoroffsetsenum sensor, float x, float y, float z)
        {
            mavlink_command_long_t PRM = new mavlink_command_long_t();
            PRM.command = (ushort)MAV_CMD.MAV_CMD_PREFLIGHT_SET_SENSOR_OFFSETS;
            PRM.target_system = sysid;
            PRM.target_component = 1;
            PRM.param1 = (float)sensor;
            PRM.param2 = x;
            PRM.param3 = y;
            PRM.param4 = z;
            PRM.param5 = 0;
            // param5 and param6 are sent as 0. The method always returns true once the packet is
            // written and waits for no acknowledgement.
            PRM.param6 = 0;  // for magnetomer.
            await SendPacketAsync<mavlink_command_long_t>(PRM);
            return true;
        }

        /// <summary>
        /// Sets the mission current.
        /// </summary>
        /// <param name="index">The index.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal async Task SetMissionCurrent(ushort index)
        {
            var pack = new mavlink_mission_set_current_t();
            pack.target_system = sysid;
            pack.target_component = 1;
            pack.seq = index;
            await SendPacketAsync<mavlink_mission_set_current_t>(pack);
        }

        #region Communication

        /// <summary>
        /// Starts the communication.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void StartCommunication(CancellationToken token)
        {
            await StartReadingPacketsAsync(token);
        }

        /// <summary>
        /// Starts the reading packets async.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task StartReadingPacketsAsync(CancellationToken token)
        {
            // The one-second wait gives the link time to come up before the first read. Cancelling
            // during it ends this method with a TaskCanceledException.
            await Task.Delay(1000, token);

            var readTask = Task.Factory.StartNew(async () =>
            {
                // The loop also stops once UseUAC is set, so no packets are read while it is on.
                while (!token.IsCancellationRequested && !UseUAC)
                {
                    try
                    {
                        var packet = await ReadPacketAsync(token);
                        await HandlePacketAsync(packet);
                    }
                    catch
                    {
                        // A failed read or handle is swallowed, and the pause keeps a broken
                        // stream from spinning the loop at full speed.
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
            // 600 bytes holds the largest frame read here: 10 header bytes, up to 255 payload
            // bytes and 2 checksum bytes, 267 in all.
            byte[] buffer = new byte[600];
            WaitFetchComm();

            byte[] data = { 0 };

            // Reads one byte at a time on a long-running thread, so blocking stream reads do not
            // tie up a pool thread.
            await Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested && !UseUAC)
                {
                    var indexInCoList = chosedcomm;
                    commStreams[indexInCoList].Read(data, 0, 1);
                    // Bytes are discarded until a start marker of 254 is seen, which
                    // resynchronises after garbage or a partial frame.
                    if (data[0] != 254)
                        continue;

                    buffer[0] = 254;

                    commStreams[indexInCoList].Read(data, 0, 1);
                    // The length byte sets how many payload bytes follow; 0 is accepted and only
                    // the checksum is read.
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

            // If cancellation or UseUAC ends the loop before a frame is read, the zeroed buffer is
            // returned as is.
            return buffer;
        }
        #endregion

        /// <summary>
        /// Hzratecheck.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Hzratecheck(double pps, int hzrate)
        {
            // Decides whether a measured packets-per-second rate matches the requested rate. Rate
            // 0 needs 0 pps, rate 1 accepts 0.5 to 2 pps, rate 3 needs at least 2 pps, rate 10
            // needs more than 5 pps, and rates above 15 need more than 15 pps. Any other rate
            // returns false.
            if ((hzrate == 0) && (pps == 0))
                return true;
            if ((hzrate == 1) && (pps >= 0.5) && (pps <= 2))
                return true;
            if ((hzrate == 3) && (pps >= 2) && (hzrate < 5))
                return true;
            if ((hzrate == 10) && (pps > 5) && (hzrate < 15))
                return true;
            if ((hzrate > 15) && (pps > 15))
                return true;
            return false;
        }

        /// <summary>
        /// Gets the datastream async.
        /// </summary>
        /// <param name="id">The identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        async Task GetDatastreamAsync(MAV_DATA_STREAM id, byte hzrate)
        {
            await Task.Run(() =>
            {
                // The returned task is not awaited, so this method can finish before the request
                // is sent.
                _RequestDatastreamAsync(id, hzrate);
            });
        }

        /// <summary>
        /// Stops the get datastream async.
        /// </summary>
        /// <param name="id">The identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        async Task StopGetDatastreamAsync(MAV_DATA_STREAM id)
        {
            await Task.Run(() =>
            {
                // Same as GetDatastreamAsync: the stop request is started but not awaited.
                _StopDatastreamAsync(id, 0);
            });
        }

        /// <summary>
        /// Gets the WPsfromstream.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetWPsfromstream(ref byte[] buffer)
        {
            {
                // buffer[5] is read as the message id and the payload is taken from offset 6.
                if (buffer[5] == (byte)MSG_ID.MISSION_COUNT)
                {
                    // A count message clears the cached list, so items that follow rebuild it from
                    // scratch.
                    MAV.wps.Clear();
                }
                if (buffer[5] == (byte)MSG_ID.MISSION_ITEM)
                {
                    var mission_item = MavlinkUtil.ByteArrayToStructure<mavlink_mission_item_t>(buffer, 6);
                    // An item with current == 2 is a guided-mode target. It is kept apart from the
                    // mission list and is not stored under its seq.
                    if (mission_item.current == 2)
                        MAV.GuidedMode = mission_item;
                    else
                        MAV.wps[mission_item.seq] = mission_item;
                }
                if (buffer[5] == (byte)MSG_ID.RALLY_POINT)
                {
                    var altitude = MavlinkUtil.ByteArrayToStructure<mavlink_rally_point_t>(buffer, 6);
                    // Rally and fence points are stored by their idx, so a repeated index
                    // overwrites the earlier entry.
                    MAV.rallypoints[altitude.idx] = altitude;
                }
                if (buffer[5] == (byte)MSG_ID.FENCE_POINT)
                {
                    var fencepoint = MavlinkUtil.ByteArrayToStructure<mavlink_fence_point_t>(buffer, 6);
                    MAV.fencepoints[fencepoint.idx] = fencepoint;
                }
            }
        }

        #region Raiser
        /// <summary>
        /// Raises the Message event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseMessageCreated(string message)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread cannot
            // null it between the check and the call.
            var handler = aij;
            if (handler != null)
            {
                MessageCreatedEventArgs e = new MessageCreatedEventArgs()
                {
                    Message = message
                };
                // The event args are created before the hop to the UI thread, so the handler gets
                // this exact message even when it runs later.
                RunOnUIThread(() => handler(this, e));
            }
        }

        /// <summary>
        /// Processes the specified action on the UI <see cref="SynchronizationContext"/>
        /// if not already in that context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunOnUIThread(Action action)
        {
            var context = SynchronizationContext.Current;

            var uicontext = UISyncContext;

            // On the UI context the action runs at once, synchronously. Elsewhere it is posted and
            // runs later, so callers must not count on it having run when this returns.
            // UISyncContext must be set, or the Post call throws.
            if (context == uicontext)
                action();
            else
                uicontext.Post((obj) => action(), null);
        }

        /// <summary>
        /// Raises the event on current <see cref="SynchronizationContext"/>
        /// if not already in that context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseEventOnUIThread(EventHandler ev)
        {
            // The caller passes the field's current value, so a handler removed after this
            // snapshot may still be called once.
            var handler = ev;
            if (handler != null)
                RunOnUIThread(() => handler(this, null));
        }

        /// <summary>
        /// Raises the event on current <see cref="SynchronizationContext"/>
        /// if not already in that context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseEventOnUIThread<TEventArgs>(EventHandler<TEventArgs> ev, TEventArgs e)
        {
            var handler = ev;
            if (handler != null)
                RunOnUIThread(() => handler(this, e));
        }

        #endregion
    }
}
