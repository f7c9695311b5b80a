/*
 * Sends MAVLink commands for the copter: landing-gear commands, arbitrary message structs,
 * data-stream start and stop requests, and parameter writes. Each method fills a mavlink struct
 * and passes it with a message id to GeneratePacketAsync. The two data-stream methods share the
 * per-message tables _packetsPerSecondBuild (when each rate was last built) and Packetspersecond
 * (the measured rate). They send nothing when a rate built within the last two seconds already
 * passes Hzratecheck for the requested rate. SetParamCoreAsync repeats the write and reads the
 * value back through GetParamAsync until it matches or the timeout runs out.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Copters
{
    public partial class PrireraCopter : UIOperationDispatcher
    {
        /// <summary>
        /// Casts the command enum straight to the byte cmd field and sends period 0.
        /// </summary>
        public async Task ControlLandingGearAsync(LandGearCommand comm)
        {
            var data = new mavlink_landgear_cmd_t
            {
                cmd = (byte)comm,
                period = 0
            };
            // The message id depends on IsNewFCS, so the same struct goes out under one of two ids
            // depending on the flight controller.
            await GeneratePacketAsync(IsNewFCS ? (byte)210 : (byte)190, data);
        }

        /// <summary>
        /// Finds the message id from the struct's runtime type: its position in
        /// MAVLINK_MESSAGE_INFO is used as the id, with MAVLINK_MESSAGE_INFO_OLD as a fallback. A
        /// type found in neither only raises a message and sends nothing.
        /// </summary>
        public async Task AcquireCtrlAuthorityAsync<TMavlinkPacket>(TMavlinkPacket indata) where TMavlinkPacket : struct
        {
            bool skip = false;
            byte msgid = 0;
            var type = indata.GetType();
            foreach (Type t in MAVLINK_MESSAGE_INFO)
            {
                // mavlink_rc_channels_old_override_t has no entry of its own here, so it is sent
                // under the index of mavlink_rc_channels_override_t.
                if (t == type || (type == typeof(mavlink_rc_channels_old_override_t) && t == typeof(mavlink_rc_channels_override_t)))
                {
                    skip = true;
                    await GeneratePacketAsync(msgid, indata);
                    break;
                }
                // msgid advances once per entry, so it equals the index of the matching entry when
                // the loop breaks.
                msgid++;
            }

            // Reached only when the loop found no match; TryGetValue overwrites msgid with the id
            // from the old table.
            if (!skip && MAVLINK_MESSAGE_INFO_OLD.TryGetValue(type, out msgid))
            {
                await GeneratePacketAsync(msgid, indata);
            }
            else if (!skip)
            {
                RaiseMessageCreated("not support mavlink packettype.");
            }
        }

        /// <summary>
        /// 请求数据流
        /// </summary>
        /// <param name="id">数据流类型</param>
        /// <param name="hzrate">频率</param>
        public async Task SetDatastreamOnceIfNeededAsync(MAV_DATA_STREAM id, byte hzrate)
        {
            // Stays 0 unless a fresh rate is read below, and the default branch relies on that.
            double packetsPerSecond = 0;
            switch (id)
            {

                case MAV_DATA_STREAM.EXTENDED_STATUS:
                    // A rate is trusted only if it was built within the last two seconds. For
                    // example, a rate built 1.5 s ago is read and may stop the request, while one
                    // built 3 s ago is ignored and the request is sent.
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.SYS_STATUS] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.SYS_STATUS];  
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    // Falls through to the sending branch whenever the rate is stale or
                    // Hzratecheck rejects it.
                    goto default;
                case MAV_DATA_STREAM.EXTRA1:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.ATTITUDE] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.ATTITUDE]; 
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        } 
                    }
                    goto default;
                case MAV_DATA_STREAM.EXTRA2:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.VFR_HUD] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.VFR_HUD];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.EXTRA3:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.AHRS] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.AHRS];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.POSITION:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.GLOBAL_POSITION_INT] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.GLOBAL_POSITION_INT];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        } 
                    }
                    goto default;
                case MAV_DATA_STREAM.RAW_CONTROLLER:
                    // This stream and RC_CHANNELS index the rate tables by literal numbers instead
                    // of MAVLINK_MSG_ID members.
                    if (_packetsPerSecondBuild[34] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[34];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        } 
                    }
                    goto default;
                case MAV_DATA_STREAM.RAW_SENSORS:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.RAW_IMU] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.RAW_IMU];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.RC_CHANNELS:
                    if (_packetsPerSecondBuild[35] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[35];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.ALL: 
                default:
                    // Skips sending only when no nonzero fresh rate was read and the caller asks
                    // for 0 Hz. ALL at 0 Hz therefore sends nothing, and ALL at 5 Hz always sends.
                    if (packetsPerSecond == 0 && hzrate == 0) return;
                    await GetDatastreamAsync(id, hzrate);
                    break;
            }
        }

        /// <summary>
        /// 关闭数据流
        /// </summary>
        /// <param name="id"></param>
        /// <param name="hzrate"></param>
        public async Task SwitchOffDatastreamIfNeededAsync(MAV_DATA_STREAM id, byte hzrate)
        {
            // Uses the same two-second freshness and Hzratecheck gate as
            // SetDatastreamOnceIfNeededAsync. Here hzrate only feeds that check and is not passed
            // to the stop request.
            double packetsPerSecond = 0;
            switch (id)
            {
                case MAV_DATA_STREAM.EXTENDED_STATUS:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.SYS_STATUS] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.SYS_STATUS];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.EXTRA1:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.ATTITUDE] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.ATTITUDE];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.EXTRA2:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.VFR_HUD] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.VFR_HUD];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.EXTRA3:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.AHRS] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.AHRS];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.POSITION:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.GLOBAL_POSITION_INT] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.GLOBAL_POSITION_INT];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.RAW_CONTROLLER:
                    if (_packetsPerSecondBuild[34] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[34];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.RAW_SENSORS:
                    if (_packetsPerSecondBuild[(byte)MAVLINK_MSG_ID.RAW_IMU] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[(byte)MAVLINK_MSG_ID.RAW_IMU];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.RC_CHANNELS:
                    if (_packetsPerSecondBuild[35] >= DateTime.Now.AddSeconds(-2))
                    {
                        packetsPerSecond = Packetspersecond[35];
                        if (Hzratecheck(packetsPerSecond, hzrate))
                        {
                            return;
                        }
                    }
                    goto default;
                case MAV_DATA_STREAM.ALL:
                default:
                    // ALL has no rate check, so it always sends a stop request.
                    await StopGetDatastreamAsync(id);
                    break;
            }
        }

        /// <summary>
        /// Sends one PARAM_SET with no read-back, so it gives no sign of whether the vehicle
        /// applied the value.
        /// </summary>
        public async Task SetFloatParamAsync(string paramname, float value)
        {
            byte[] bytes;
            var data = new mavlink_param_set_t
            {
                target_system = sysid,
                target_component = compid,
                param_type = 4
            };

            // Encodes the name as UTF-8 before fitting it into the fixed 16-byte param_id field.
            bytes = Encoding.GetEncoding("utf-8").GetBytes(paramname);
            // Pads with zero bytes or truncates to exactly 16 bytes. A 7-byte name such as
            // "RTL_ALT" gets 9 trailing zeros, and a 20-byte name loses its last 4 bytes.
            Array.Resize(ref bytes, 16);
            data.param_id = bytes;

            data.param_value = value;
            await GeneratePacketAsync(MAVLINK_MSG_ID.PARAM_SET, data);
        }

        /// <summary>
        /// A millisecondsTimeout of -1 retries forever; any other value bounds the total retry time
        /// measured by the stopwatch.
        /// </summary>
        public async Task SetParamCoreAsync(string paramName, float paramValue, int millisecondsTimeout = -1)
        {
            Stopwatch sw = Stopwatch.StartNew();
            var data = new mavlink_param_set_t
            {
                target_system = sysid,
                target_component = compid,
                param_type = 4
            };
            // Unlike SetFloatParamAsync, this writes into a fixed 16-byte buffer. A name whose
            // UTF-8 form exceeds 16 bytes makes GetBytes throw instead of being truncated.
            byte[] bytes = new byte[16];

            Encoding.GetEncoding("utf-8").GetBytes(paramName, 0, paramName.Length, bytes, 0);
            data.param_id = bytes;

            data.param_value = paramValue;
            // Each round sends the write and then verifies it, so a lost packet or a missed reply
            // only costs one more round.
            do
            {
                // Sends the same PARAM_SET twice per round.
                for (int i = 0; i < 2; i++)
                {
                    await GeneratePacketAsync(MAVLINK_MSG_ID.PARAM_SET, data).ConfigureAwait(false);
                }
                try
                {
                    // Each read-back waits forever in infinite mode, otherwise up to 5000 ms, and
                    // is compared with exact float equality. With millisecondsTimeout 3000, the
                    // first read can use all 5000 ms, and the loop then ends after a single round.
                    if (await GetParamAsync(paramName, (millisecondsTimeout == -1) ? -1 : 5000).ConfigureAwait(false) == paramValue)
                    {
                        sw.Stop();
                        return;
                    }
                }
                catch (TimeoutException) { }
            } while (millisecondsTimeout == -1 || (sw.ElapsedMilliseconds < millisecondsTimeout));
            sw.Stop();
            // Reached only with a finite timeout, after the elapsed time has passed it without a
            // matching read-back.
            throw new TimeoutException("设置参数'" + paramName + "'时超时");
        }
    }
}
