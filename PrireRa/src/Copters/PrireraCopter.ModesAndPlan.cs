/*
 * Sends flight-mode changes, mission upload and download requests, sensor offsets and
 * current-waypoint selection to the vehicle as MAVLink packets, and runs the background send and
 * receive loop. The three enum-based SetModeAsync overloads turn a mode enum into a
 * mavlink_set_mode_t with TranslateMode and pass it to the private overload, which sends it. Most
 * mission methods build a message addressed to this vehicle's sysid and compid and hand it to
 * GeneratePacketAsync, several after setting the shared giveComport flag. SendPackets runs
 * heartbeat sending and packet reading side by side, reporting any exception as a message.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using TaskTools.Utilities;
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Copters
{
    public partial class PrireraCopter : UIOperationDispatcher
    {

        /// <summary>
        /// Dont use it any more, please use SetModeHeliCopter
        /// Set the mode for Helicopter
        /// </summary>
        /// <param name="modein">mode input</param>
        /// <returns> No return</returns>
        [Obsolete("Dont use it any more, please use SetModeHeliCopter")]
        internal async Task SetModeAsync(Ac2modesForHelicopter modein)
        {
            try
            {
                var mode = new mavlink_set_mode_t();
                // When TranslateMode returns false the method returns quietly: nothing is sent and
                // no message is raised.
                if (!TranslateMode(modein, ref mode))
                {
                    return;
                }
                await SetModeAsync(mode);
            }
            catch
            {
                // Any exception from translation or sending is swallowed here and reported as a
                // translated message, so the caller's task still completes normally.
                RaiseMessageCreated(T(@"Request failed."));
            }
        }

        /// <summary>
        /// Dont use it any more, please use SetModeFixedCopter
        /// Set the mode for FixedWind
        /// </summary>
        /// <param name="modein">mode input</param>
        /// <returns> No return</returns>
        [Obsolete("Dont use it any more, please use SetModeFixedCopter")]
        internal async Task SetModeAsync(Ac2modesForFixedWing modein)
        {
            try
            {
                var mode = new mavlink_set_mode_t();
                if (!TranslateMode(modein, ref mode))
                {
                    return;
                }
                await SetModeAsync(mode);
            }
            catch
            {
                RaiseMessageCreated(T(@"Request failed."));
            }
        }

        /// <summary>
        /// Set the mode
        /// </summary>
        /// <param name="modein">mode input</param>
        /// <returns> No return</returns>
        public async Task SetModeAsync(ac2modes modein)
        {
            try
            {
                var mode = new mavlink_set_mode_t();
                if (!TranslateMode(modein, ref mode))
                {
                    return;
                }
                await SetModeAsync(mode);
            }
            catch
            {
                RaiseMessageCreated(T(@"Request failed."));
            }
        }

        private async Task SetModeAsync(mavlink_set_mode_t mode, MAV_MODE_FLAG base_mode = 0)
        {
            // The flags are OR'd onto the base_mode that TranslateMode produced, so the default of
            // 0 leaves it unchanged; for example, a translated value of 1 with flag 128 is sent as
            // 129.
            mode.base_mode |= (byte)base_mode;
            await GeneratePacketAsync(MAVLINK_MSG_ID.SET_MODE, mode);
            // The same SET_MODE packet is sent twice, 10 ms apart.
            await Task.Delay(10);
            await GeneratePacketAsync(MAVLINK_MSG_ID.SET_MODE, mode);
        }

        /// <summary> 
        ///请求家位置信息 
        /// </summary> 
        public async Task getHomeAsync()
        {
            // MISSION_REQUEST_LIST asks the vehicle for its mission item count; no message that
            // names the home position is sent here.
            mavlink_mission_request_list_t packet = new mavlink_mission_request_list_t
            {
                target_system = sysid,
                target_component = compid
            };

            await GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_REQUEST_LIST, packet);

        }

        /// <summary>
        /// reset ardupilot wp eeprom
        /// </summary>
        /// <param name="index">ardupilot wp number</param>
        public async Task ResetPlan(ushort index)
        {
            // IsNewFCS chooses the path: newer controllers get a MISSION_REQUEST_INT for item
            // index, and others go through SendWpPullAsync with the same index.
            if (IsNewFCS)
            {
                // giveComport is set before sending and is not cleared anywhere in this method.
                giveComport = true;
                var req = new mavlink_mission_request_int_t
                {
                    target_system = sysid,
                    target_component = compid,
                    seq = index
                };
                await GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_REQUEST_INT, req);
            }
            else
            {
                await SendWpPullAsync(index);
            }
        }

        /// <summary>
        /// set WP total count
        /// </summary>
        /// <param name="wp_total">number of waypoints</param>
        public async Task SetWPTotal(ushort wp_total)
        {
            giveComport = true;
            var req = new mavlink_mission_count_t
            {
                target_system = sysid,
                target_component = compid,
                count = wp_total
            };
            await GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_COUNT, req);
        }

        /// <summary>
        /// set WP
        /// </summary>
        /// <param name="loc">waypoint location and parameters</param>
        public async Task SetWP(Locationwp loc, byte current, byte autocontinue, MAV_FRAME frame, ushort index)
        {
            giveComport = true;
            // Latitude goes to x and longitude to y, both narrowed to float. The command comes
            // from loc.id, and seq is the given index.
            var req = new mavlink_mission_item_t
            {
                target_system = sysid,
                target_component = compid,
                command = (ushort)loc.id,
                current = current,
                autocontinue = autocontinue,
                frame = (byte)frame,
                y = (float)(loc.lng),
                x = (float)(loc.lat),
                z = (loc.alt),
                param1 = loc.p1,
                param2 = loc.p2,
                param3 = loc.p3,
                param4 = loc.p4,
                seq = index
            };
            await GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_ITEM, req);
        }

        /// <summary>
        /// trim the sensor
        /// </summary>
        public async Task<bool> DoOffsetSensor(Sensoroffsetsenum sensor, float x, float y, float z)
        {
            // The sensor enum value goes as the first parameter and the three offsets as the next
            // three, with the last three zeroed. The result is DoCommandAsync's bool.
            return await DoCommandAsync(MAV_CMD.PREFLIGHT_SET_SENSOR_OFFSETS, (int)sensor, x, y, z, 0, 0, 0);
        }

        /// <summary>
        /// set the current WP
        /// </summary>
        /// <param name="index">waypoint index</param>
        public async Task SetCurrentWPAsync(ushort index)
        {
            var req = new mavlink_mission_set_current_t
            {
                target_component = compid,
                target_system = sysid,
                seq = index
            };
            // Unlike the other mission writes, this one leaves giveComport untouched.
            await GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_SET_CURRENT, req);
        }

        /// <summary>
        /// This is async void, so callers cannot await it; it returns at its first await, and
        /// errors are only seen through RaiseMessageCreated.
        /// </summary>
        private async void SendPackets(CancellationToken token)
        {
            try
            {
                // With _autoSendHeartbeat off, sendTask is already complete, so only reading is
                // awaited. Heartbeats identify this side as a GCS with an invalid autopilot type.
                var sendTask = _autoSendHeartbeat ? SendHeatbeatAsync(new mavlink_heartbeat_t { type = (byte)MAV_TYPE.GCS, autopilot = (byte)MAV_AUTOPILOT.INVALID, mavlink_version = 3 }, token) : TaskUtils.CompletedTask;
                var readTask = ReceivePacketsAsync(token);
                // ConfigureAwait(false) lets the rest of the method, including the error report,
                // run off the caller's context.
                await Task.WhenAll(sendTask, readTask).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                RaiseMessageCreated(ex.ToString());
            }
        }
    }
}
