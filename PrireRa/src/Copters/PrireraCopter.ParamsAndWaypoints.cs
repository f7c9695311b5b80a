/*
 * Provides the copter's thread-safe event accessors and its MAVLink helpers for RC overrides,
 * parameters, flight modes, data streams and missions. Each packet sent here is a MAVLink struct
 * addressed to sysid and component 1. It goes to SendPacketAsync, which hands it to
 * GeneratePacketAsync with the struct's message id. Parameter reads and writes forward to
 * GetParamCoreAsync and SetParamCoreAsync, and mode translators only fill a mavlink_set_mode_t for
 * a later send. Incoming mission, rally and fence packets are parsed by GetWPsfromstream into the
 * shared MAV collections. Messages reach subscribers through RunOnUIThread, which runs them inline
 * on the UI context or posts them there.
 */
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

using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;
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
                // Lock-free subscribe: snapshot the handler field, build a new combined delegate
                // from the snapshot, and store it only if the field still holds that snapshot.
                // Delegates are immutable, so an add or remove running at the same time on another
                // thread is never lost.
                EventHandler originalHandler = aig;
                EventHandler assumedHandler;

                do
                {
                    assumedHandler = originalHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(assumedHandler, value);
                    // CompareExchange returns the value it actually found; if another thread
                    // changed the field after the snapshot, that value differs from assumedHandler
                    // and the loop retries from it.
                    originalHandler = Interlocked.CompareExchange(ref aig, newHandler, assumedHandler);
                } while (originalHandler != assumedHandler);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Unsubscribe uses the same retry loop; removing a handler that was never added
                // leaves the list as it was, and removing the last one sets the field to null.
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
                // Same compare-and-swap loop as ConnectionBroken, over the error-packet handler
                // field.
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
                // Same compare-and-swap loop, over the log-data handler field.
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
                // Same compare-and-swap loop; this is the field RaiseMessageCreated snapshots
                // before raising.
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
                // Same compare-and-swap loop, over the packet-handled handler field.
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
        /// RC channel override.
        /// Values can be zero for no change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetChannelsAsync(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null, ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null)
        {
            var pack = new mavlink_rc_channels_override_t();
            // Every omitted or null channel becomes 0 in the packet; for example
            // SetChannelsAsync(ch3: 1500) sends 1500 on channel 3 and 0 on the other seven.
            pack.chan1_raw = ch1 ?? 0;
            pack.chan2_raw = ch2 ?? 0;
            pack.chan3_raw = ch3 ?? 0;
            pack.chan4_raw = ch4 ?? 0;
            pack.chan5_raw = ch5 ?? 0;
            pack.chan6_raw = ch6 ?? 0;
            pack.chan7_raw = ch7 ?? 0;
            pack.chan8_raw = ch8 ?? 0;
            // Addressed to the connected system and component 1, like the other senders here.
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
            // Forwards unchanged, so the default of -1 reaches GetParamCoreAsync as given.
            return await GetParamCoreAsync(paramName, millisecondsTimeout);
        }

        /// <summary>
        /// Sends the packet async.
        /// </summary>
        /// <typeparam name="TMavlinkPacket">The type of the t mavlink packet.</typeparam>
        /// <param name="indata">The indata.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SendPacketAsync<TMavlinkPacket>(TMavlinkPacket indata)
        {
            // The message id is the one of the struct type; the frame is built and written
            // through Connection as GeneratePacketAsync does for every other message.
            await GeneratePacketAsync((byte)MavlinkUtil.GetPacketMsgId<TMavlinkPacket>(), indata);
        }

        /// <summary>
        /// Requests the datastream async.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="hzrate">The hzrate.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task RequestDatastreamAsync(MAV_DATA_STREAM id, byte hzrate)
        {
            // Forwards to RequestDataStreamAsync, whose name differs from this one only in letter
            // case.
            await RequestDataStreamAsync(id, hzrate);
        }

        /// <summary>
        /// Stops the datastream async.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="hzrate">The hzrate.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task StopDatastreamAsync(MAV_DATA_STREAM id, byte hzrate)
        {
            await StopDataStreamAsync(id);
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
            // No timeout is passed, so the default of SetParamCoreAsync applies.
            await SetParamCoreAsync(paramname, value);
        }

        /// <summary>
        /// Sets the parameter with one send-and-read-back round.
        /// </summary>
        /// <param name="paramname">The paramname.</param>
        /// <param name="value">The value.</param>
        /// <returns>Task.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetParamOnceAsync(string paramname, float value)
        {
            // A timeout of 0 is passed, unlike SetParamAsync, which uses the default of
            // SetParamCoreAsync.
            await SetParamCoreAsync(paramname, value, 0);
        }

        /// <summary>
        /// Sets the parameter twice, 500 ms apart.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="paramValue">The parameter value.</param>
        /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
        /// <returns>Task.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetParamTwiceAsync(string paramName, float paramValue, int millisecondsTimeout = -1)
        {
            // The two writes run strictly in order. If the first throws, the second never runs. On
            // success the call takes at least 500 ms plus both rounds.
            await SetParamCoreAsync(paramName, paramValue, millisecondsTimeout);
            await Task.Delay(500);
            await SetParamCoreAsync(paramName, paramValue, millisecondsTimeout);
        }

        /// <summary>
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
            // Base mode 0x01 is the MAVLink custom-mode-enabled flag, so the vehicle reads
            // custom_mode as the mode number. The enum value is copied there unchanged with no
            // range check, so this overload always returns true.
            mode.base_mode = 0x01;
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
            // Fixed-wing modes are copied the same way, without a range check, so this overload
            // also always returns true.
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
            // Only values 0 to 20 inclusive are accepted. For example, 21 raises a MessageCreated
            // text, returns false and leaves every field of mode untouched.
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
            // Target_system is set before the check, so a rejected name still changes that one
            // field of mode.
            mode.target_system = sysid;

            // The name is upper-cased before the lookup, so the caller's letter case does not
            // matter.
            int val = EnumTranslator.GetValue<ac2modes>(modein.ToUpper());

            // Only these ten values pass. Any other result, including 4 and anything above 10,
            // reports the failure through MessageCreated and returns false.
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
            // In the MAVLink mission protocol this request makes the vehicle answer with
            // MISSION_COUNT, which GetWPsfromstream handles by clearing MAV.wps.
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
            // Asks for the single item with this sequence number.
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
            // In the MAVLink mission protocol this count opens an upload; the items themselves are
            // then sent with WriteWPAsync for seq 0 through wp_total - 1.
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
            // All four command parameters are zero, so the item is a plain waypoint with no extra
            // options.
            packet2.param1 = 0;
            packet2.param2 = 0;
            packet2.param3 = 0;
            packet2.param4 = 0;
            // Degrees are scaled by 1e7 and truncated to int, as the integer mission item expects.
            // For example, 12.5 becomes 125000000, and even 180 degrees stays within int range.
            packet2.x = (int)(loc.lat * 1.0e7);
            packet2.y = (int)(loc.lng * 1.0e7);
            // Altitude goes out as a float in the units of loc.alt, read against the chosen frame.
            packet2.z = (float)(loc.alt);
            packet2.frame = (byte)frame;
            packet2.current = current;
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
            // The sensor enum value travels as a float in param1, with the three offsets in param2
            // to param4.
            PRM.param1 = (float)sensor;
            PRM.param2 = x;
            PRM.param3 = y;
            PRM.param4 = z;
            PRM.param5 = 0;
            PRM.param6 = 0;  // for magnetomer.
            await SendPacketAsync<mavlink_command_long_t>(PRM);
            // Returns true as soon as the packet has been handed to SendPacketAsync; no
            // acknowledgement is awaited.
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
            // Tells the vehicle which mission item to make current.
            pack.seq = index;
            await SendPacketAsync<mavlink_mission_set_current_t>(pack);
        }

        /// <summary>
        /// Hzratecheck.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Hzratecheck(double pps, int hzrate)
        {
            // Compares a measured packet rate pps with a requested hzrate. A rate of 0 needs pps
            // of exactly 0; 1 accepts 0.5 to 2; 3 accepts 2 or more; 10 accepts above 5; any rate
            // above 15 needs pps above 15. So (1.2, 1) is true, (1.2, 3) is false, and hzrate 5 or
            // 15 always gives false.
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
            // Issues the stream request from a thread-pool thread rather than the caller's
            // context.
            await Task.Run(() =>
            {
                RequestDataStreamAsync(id, hzrate);
            });
        }

        /// <summary>
        /// Stops the get datastream async.
        /// </summary>
        /// <param name="id">The identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        async Task StopGetDatastreamAsync(MAV_DATA_STREAM id)
        {
            // Issues the stop request from a thread-pool thread rather than the caller's context.
            await Task.Run(() =>
            {
                StopDataStreamAsync(id);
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
                // Byte 5 holds the message id and the payload starts at byte 6, as in a MAVLink 1
                // frame. Each id is tested separately below.
                if (buffer[5] == (byte)MSG_ID.MISSION_COUNT)
                {
                    // A count marks a fresh mission download, so earlier items are dropped before
                    // the new ones arrive.
                    MAV.wps.Clear();
                }
                if (buffer[5] == (byte)MSG_ID.MISSION_ITEM)
                {
                    var mission_item = MavlinkUtil.ByteArrayToStructure<mavlink_mission_item_t>(buffer, 6);
                    // An item whose current field is 2 is kept apart as MAV.GuidedMode instead of
                    // joining the waypoint list. Other items are stored under their seq, so a
                    // repeated seq overwrites the earlier item.
                    if (mission_item.current == 2)
                        MAV.GuidedMode = mission_item;
                    else
                        MAV.wps[mission_item.seq] = mission_item;
                }
                if (buffer[5] == (byte)MSG_ID.RALLY_POINT)
                {
                    // Rally points are stored under their idx, so a resent point replaces the
                    // earlier one.
                    var altitude = MavlinkUtil.ByteArrayToStructure<mavlink_rally_point_t>(buffer, 6);
                    MAV.rallypoints[altitude.idx] = altitude;
                }
                if (buffer[5] == (byte)MSG_ID.FENCE_POINT)
                {
                    // Fence points are stored under their idx, so a resent point replaces the
                    // earlier one.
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
            // Copied to a local so an unsubscribe on another thread cannot null the field between
            // the check and the call.
            var handler = aij;
            if (handler != null)
            {
                // The args object is built once on the raising thread and captured by the call
                // that may be posted.
                MessageCreatedEventArgs e = new MessageCreatedEventArgs()
                {
                    Message = message
                };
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
            // When the caller already runs on the UI context the action runs inline and
            // synchronously. Otherwise Post queues it and returns at once, so handlers may run
            // after the raiser has moved on.
            var context = SynchronizationContext.Current;

            var uicontext = UISyncContext;

            // If both contexts are null they compare equal and the action runs inline. In every
            // other case UISyncContext must be set, because Post is called on it.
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
            // Handlers receive null as their args, not EventArgs.Empty.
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
            // Same snapshot and dispatch as the plain overload, but passes the given args through
            // to every handler.
            var handler = ev;
            if (handler != null)
                RunOnUIThread(() => handler(this, e));
        }

        #endregion
    }
}
