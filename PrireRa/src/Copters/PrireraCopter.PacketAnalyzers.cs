/*
 * Decodes incoming MAVLink-framed packets into the copter's state fields and notifies listeners on
 * the UI thread. Each Analyze method takes a whole frame and maps the payload, starting at offset
 * 6, onto a message struct with MavlinkUtil.ByteArrayToStructure. It then copies or scales the
 * struct's fields into members shared across the partial class and raises an event through
 * RunOnUIThread or RaiseReceiveDataStreamEventOnUIThread, passing header byte 5. Some fields have
 * more than one writer: lat and lng are set by both the global position and the raw GPS handlers,
 * so whichever packet is processed last wins. IsNewFCS chooses between struct layouts and gates
 * some fields.
 */
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class PrireraCopter : UIOperationDispatcher
    {
        /// <summary>
        /// 飞机状态数据报文包（全局位置）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeGlobalPositionIntPacket(byte[] buffer)
        {
            // The payload begins at offset 6, after the header bytes this class reads at indices 1
            // to 5.
            mavlink_global_position_int_t globalpos = (mavlink_global_position_int_t)MavlinkUtil.ByteArrayToStructure<mavlink_global_position_int_t>(buffer, 6);
            useLocation = true;
            // Both coordinates zero marks a position as absent. Only then are relalt, lat and lng
            // left at their previous values. One zero coordinate alone is accepted, so lat 0 with
            // lon 1000000 still gives lng 0.1.
            if (globalpos.lat == 0 && globalpos.lon == 0)
            {
                useLocation = false;
            }
            else
            {
                relalt = globalpos.relative_alt;
                // Coordinates arrive as integers scaled by 1E7; 301234567 becomes 30.1234567
                // degrees.
                lat = globalpos.lat / 1E+7;
                lng = globalpos.lon / 1E+7;
            }
            // Byte 5 of the header is forwarded as the stream type, as every data-stream handler
            // here does.
            RaiseReceiveDataStreamEventOnUIThread(buffer[5]);
        }

        /// <summary>
        /// 飞机状态数据报文包（GPS信息）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeGpsRawIntPacket(byte[] buffer)
        {
            mavlink_gps_raw_int_t rawgps = (mavlink_gps_raw_int_t)MavlinkUtil.ByteArrayToStructure<mavlink_gps_raw_int_t>(buffer, 6);
            BitConverter.ToInt32(buffer, 14);
            BitConverter.ToInt32(buffer, 18);
            // There is no zero-position check here, unlike the global position handler, so a zero
            // fix overwrites lat and lng with 0.
            lat = (double)rawgps.lat * 1E-07;
            lng = (double)rawgps.lon * 1E-07;
            // alt is scaled by 0.001, so 12345 becomes 12.345.
            gpsalt = (float)rawgps.alt * 0.001f;
            gpsstatus = (byte)rawgps.fix_type;
            // eph is divided by 100 and rounded to two decimals, so 123 becomes 1.23 and 1234
            // becomes 12.34.
            gpshdop = (float)Math.Round((double)rawgps.eph / 100.0, 2);
            satcount = rawgps.satellites_visible;
            // cog is in hundredths, so 18050 becomes 180.5.
            groundcourse = (float)rawgps.cog * 0.01f;
            RaiseReceiveDataStreamEventOnUIThread(buffer[5]);
        }

        /// <summary>
        /// 飞机状态数据报文包（心跳包）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeHeartbeatPacket(byte[] buffer)
        {
            // The reset comes before both early returns, so heartbeats that are later ignored
            // still clear _dataTimeOut.
            _dataTimeOut = 0;
            // Both heartbeat structs are read through dynamic. The member accesses below bind at
            // run time to whichever layout was chosen, and they rely on both layouts having fields
            // with the same names.
            dynamic val;
            // When header byte 1 equals 17 the extended heartbeat layout is decoded; any other
            // value gets the standard layout.
            if (buffer[1] == 17)
            {
                val = MavlinkUtil.ByteArrayToStructure<mavlink_heartbeat_t_extend>(buffer, 6);
            }
            else
            {
                val = MavlinkUtil.ByteArrayToStructure<mavlink_heartbeat_t>(buffer, 6);
            }
            // apname is assigned before the check, so it holds INVALID even when the packet is
            // then ignored.
            apname = (MAV_AUTOPILOT)val.autopilot;
            // An INVALID autopilot is accepted only when IsNewFCS is set; otherwise nothing after
            // this point is updated.
            if (apname == MAV_AUTOPILOT.INVALID && !IsNewFCS)
            {
                return;
            }
            mavlinkversion = val.mavlink_version;
            aptype = (MAV_TYPE)val.type;
            // Heartbeats whose type is GCS stop here, after mavlinkversion and aptype are written
            // but before sysid, compid, armed, failsafe and mode change.
            if (aptype == MAV_TYPE.GCS)
            {
                return;
            }
            sysid = (byte)buffer[3];
            compid = (byte)buffer[4];
            recvpacketcount = (byte)buffer[2];
            // Only the top bit of base_mode counts: 0x81 gives armed true, 0x01 gives false.
            armed = ((val.base_mode & 0x80) == 0x80);
            failsafe = (val.system_status == 5);
            mode = val.custom_mode;
            // Copying the event to a local before the null check means an unsubscribe on another
            // thread between check and call cannot yield a null invocation. The delegate captures
            // that local.
            MyEventHandler eventHandler = ReceiveHeartBearEvent;
            if (eventHandler != null)
            {
                RunOnUIThread((Action)delegate
                {
                    eventHandler(this, iErrorData, iDataCount);
                });
            }
            // sendReq is set before the task starts, so later heartbeats skip this branch while it
            // stays true. The request starts only with _autoRequestData on and mavlinkversion
            // equal to 3.
            if (_autoRequestData && mavlinkversion == 3 && !sendReq)
            {
                sendReq = true;
                Task.Run(new Func<Task>(GetCopterDataAsync));
            }
        }

        /// <summary>
        /// 飞机状态数据报文包（内存和内核信息）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeMemInfoPacket(byte[] buffer)
        {
            mavlink_meminfo_t meminfo = (mavlink_meminfo_t)MavlinkUtil.ByteArrayToStructure<mavlink_meminfo_t>(buffer, 6);
            freemem = meminfo.freemem;
            brklevel = meminfo.brkval;
            RaiseReceiveDataStreamEventOnUIThread(buffer[5]);
        }

        /// <summary>
        /// 飞机状态数据报文包（当前的导航器输出）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeNavControllerOutputPacket(byte[] buffer)
        {
            mavlink_nav_controller_output_t navctlmsg = (mavlink_nav_controller_output_t)MavlinkUtil.ByteArrayToStructure<mavlink_nav_controller_output_t>(buffer, 6);
            nav_roll = navctlmsg.nav_roll;
            nav_pitch = navctlmsg.nav_pitch;
            nav_bearing = navctlmsg.nav_bearing;
            target_bearing = navctlmsg.target_bearing;
            wp_dist = navctlmsg.wp_dist;
            alt_error = navctlmsg.alt_error;
            // aspd_error is in hundredths, so 250 becomes 2.5; the other navigation fields are
            // stored unscaled.
            aspd_error = (float)navctlmsg.aspd_error / 100f;
            xtrack_error = navctlmsg.xtrack_error;
            RaiseReceiveDataStreamEventOnUIThread(buffer[5]);
        }

        /// <summary>
        /// 飞机状态数据报文包（参数读取）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeParamValuePacket(byte[] buffer)
        {
            mavlink_param_value_t par = (mavlink_param_value_t)MavlinkUtil.ByteArrayToStructure<mavlink_param_value_t>(buffer, 6);
            // param_total is overwritten with the count carried by every parameter packet.
            param_total = (ushort)par.param_count;
            // param_id is a fixed-size byte array. The name is cut at the first NUL, so padding
            // such as "RC1_MIN\0\0" yields "RC1_MIN". A name that fills the whole array has no NUL
            // and is kept entire.
            string paramID = Encoding.ASCII.GetString(par.param_id);
            int idx = paramID.IndexOf('\0');
            bool req = false;
            if (idx != -1)
            {
                paramID = paramID.Substring(0, idx);
            }
            try
            {
                // ReceiveParamEvent fires only when a new name is first added. Updates to a known
                // parameter change its value and type but raise no event.
                if (!param.ContainsKey(paramID))
                {
                    req = true;
                }
                param[paramID] = par.param_value;
                param_types[paramID] = (MAV_PARAM_TYPE)par.param_type;
            }
            catch (IndexOutOfRangeException)
            {
            }
            MyEvent eventHandler = ReceiveParamEvent;
            // The non-short-circuit & evaluates both operands; the event fires only when a handler
            // exists and the name was new.
            if ((eventHandler != null) & req)
            {
                RunOnUIThread((Action)delegate
                {
                    // The handler gets the trimmed name plus the packet's own index and total, so
                    // a listener can track load progress.
                    eventHandler(this, paramID, par.param_index, par.param_count);
                });
            }
        }

        /// <summary>
        /// 飞机状态数据报文包（无线电指标）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeRadioPacket(byte[] buffer)
        {
            mavlink_radio_t radio = (mavlink_radio_t)MavlinkUtil.ByteArrayToStructure<mavlink_radio_t>(buffer, 6);
            remrssi = radio.remrssi;
            Rssi = radio.rssi;
            RaiseReceiveDataStreamEventOnUIThread(buffer[5]);
        }

        /// <summary>
        /// 飞机状态数据报文包（原始IMU传感器读数）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeRawImuPacket(byte[] buffer)
        {
            // Readings are stored raw with no scaling. ReceiveSensorEvent passes only the sender,
            // so listeners read these fields themselves.
            mavlink_raw_imu_t raw_imu = (mavlink_raw_imu_t)MavlinkUtil.ByteArrayToStructure<mavlink_raw_imu_t>(buffer, 6);
            gx = raw_imu.xgyro;
            gy = raw_imu.ygyro;
            gz = raw_imu.zgyro;
            ax = raw_imu.xacc;
            ay = raw_imu.yacc;
            az = raw_imu.zacc;
            mx = raw_imu.xmag;
            my = raw_imu.ymag;
            mz = raw_imu.zmag;
            MyRevSensorEvent eventHandler = ReceiveSensorEvent;
            if (eventHandler != null)
            {
                RunOnUIThread((Action)delegate
                {
                    eventHandler(this);
                });
            }
        }

        /// <summary>
        /// 飞机状态数据报文包（RC通道）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeRCChannelsRawPacket(byte[] buffer)
        {
            mavlink_rc_channels_raw_t chan = (mavlink_rc_channels_raw_t)MavlinkUtil.ByteArrayToStructure<mavlink_rc_channels_raw_t>(buffer, 6);
            ch1in = chan.chan1_raw;
            ch2in = chan.chan2_raw;
            ch3in = chan.chan3_raw;
            ch4in = chan.chan4_raw;
            ch5in = chan.chan5_raw;
            ch6in = chan.chan6_raw;
            ch7in = chan.chan7_raw;
            ch8in = chan.chan8_raw;
            // BInitChannel latches true on the first RC packet; this handler never sets it back to
            // false.
            if (!BInitChannel)
            {
                BInitChannel = true;
            }
            // rssi is mapped from 0 to 255 onto 0 to 100: 255 gives 100, 128 gives about 50.2, 0
            // gives 0.
            rxrssi = (float)((double)(int)chan.rssi / (double)byte.MaxValue * 100.0);
            RaiseReceiveDataStreamEventOnUIThread(buffer[5]);
        }

        /// <summary>
        /// 飞机状态数据报文包（第二个IMU传感器数据）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeScaledImu2Packet(byte[] buffer)
        {
            // Values are copied unconverted into the second set of sensor fields, separate from
            // the raw IMU ones; the event carries only the sender.
            mavlink_scaled_imu2_t scaled_imu2 = (mavlink_scaled_imu2_t)MavlinkUtil.ByteArrayToStructure<mavlink_scaled_imu2_t>(buffer, 6);
            gx2 = scaled_imu2.xgyro;
            gy2 = scaled_imu2.ygyro;
            gz2 = scaled_imu2.zgyro;
            ax2 = scaled_imu2.xacc;
            ay2 = scaled_imu2.yacc;
            az2 = scaled_imu2.zacc;
            mx2 = scaled_imu2.xmag;
            my2 = scaled_imu2.ymag;
            mz2 = scaled_imu2.zmag;
            MyRevScaleImu2Event eventHandler = ReceiveScaleImu2Event;
            if (eventHandler != null)
            {
                RunOnUIThread((Action)delegate
                {
                    eventHandler(this);
                });
            }
        }

        /// <summary>
        /// 飞机状态数据报文包（传感器和放射问询数据）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeSensorOffsetsPacket(byte[] buffer)
        {
            // Offsets and calibration values are copied as they arrive; listeners read them from
            // the fields after ReceiveSensorOffsetsEvent.
            mavlink_sensor_offsets_t sensor_offset = (mavlink_sensor_offsets_t)MavlinkUtil.ByteArrayToStructure<mavlink_sensor_offsets_t>(buffer, 6);
            mag_ofs_x = sensor_offset.mag_ofs_x;
            mag_ofs_y = sensor_offset.mag_ofs_y;
            mag_ofs_z = sensor_offset.mag_ofs_z;
            mag_declination = sensor_offset.mag_declination;
            raw_press = sensor_offset.raw_press;
            raw_temp = sensor_offset.raw_temp;
            gyro_cal_x = sensor_offset.gyro_cal_x;
            gyro_cal_y = sensor_offset.gyro_cal_y;
            gyro_cal_z = sensor_offset.gyro_cal_z;
            accel_cal_x = sensor_offset.accel_cal_x;
            accel_cal_y = sensor_offset.accel_cal_y;
            accel_cal_z = sensor_offset.accel_cal_z;
            MyRevSensorOffsetsEvent eventHandler = ReceiveSensorOffsetsEvent;
            if (eventHandler != null)
            {
                RunOnUIThread((Action)delegate
                {
                    eventHandler(this);
                });
            }
        }

        /// <summary>
        /// 飞机状态数据报文包（状态文本）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeStatusTextPacket(byte[] buffer)
        {
            mavlink_statustext_t status = (mavlink_statustext_t)MavlinkUtil.ByteArrayToStructure<mavlink_statustext_t>(buffer, 6);
            // The text is cut at the first zero byte; with no zero byte the whole array is
            // decoded.
            int index = Array.IndexOf(status.text, (byte)0);
            if (index == -1)
            {
                index = status.text.Length;
            }
            string log = Encoding.ASCII.GetString(status.text, 0, index);
            // The decoded string is captured by the closure, so the UI-thread call gets this
            // packet's text even if another status packet arrives first.
            var eventHandler = aii;
            if (eventHandler != null)
            {
                RunOnUIThread((Action)delegate
                {
                    eventHandler(log);
                });
            }
        }

        /// <summary>
        /// 飞机状态数据报文包（系统状态）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeSysStatusPacket(byte[] buffer)
        {
            mavlink_sys_status_t sysstatus = (mavlink_sys_status_t)MavlinkUtil.ByteArrayToStructure<mavlink_sys_status_t>(buffer, 6);
            battery_voltage = sysstatus.voltage_battery;
            battery_remaining = sysstatus.battery_remaining;
            current_battery = sysstatus.current_battery;
            canFlyTime = sysstatus.drop_rate_comm;
            returnTime = sysstatus.errors_comm;
            landTime = sysstatus.errors_count1;
            // batteryTemperature is updated only for IsNewFCS; otherwise it keeps its previous
            // value.
            if (IsNewFCS)
            {
                batteryTemperature = sysstatus.errors_count4;
            }
            Mavlink_Sensors sensors_enabled = new Mavlink_Sensors(sysstatus.onboard_control_sensors_enabled);
            Mavlink_Sensors sensors_health = new Mavlink_Sensors(sysstatus.onboard_control_sensors_health);
            // A sensor counts as bad when it is either disabled or unhealthy. GPS enabled but
            // unhealthy gives true, and disabled GPS gives true whatever its health. Only enabled
            // and healthy gives false. The same rule holds for each sensor below.
            if (!sensors_health.Gps || !sensors_enabled.Gps)
            {
                bGPSBadHealth = true;
            }
            else
            {
                bGPSBadHealth = false;
            }
            if (!sensors_health.Gyro || !sensors_enabled.Gyro)
            {
                bGyroBadHealth = true;
            }
            else
            {
                bGyroBadHealth = false;
            }
            if (!sensors_health.Accelerometer || !sensors_enabled.Accelerometer)
            {
                bAccel = true;
            }
            else
            {
                bAccel = false;
            }
            if (!sensors_health.Compass || !sensors_enabled.Compass)
            {
                bCompass = true;
            }
            else
            {
                bCompass = false;
            }
            if (!sensors_health.Barometer || !sensors_enabled.Barometer)
            {
                bBarometer = true;
            }
            else
            {
                bBarometer = false;
            }
            var eventHandler = ReceiveSysStatusEvent;
            if (eventHandler != null)
            {
                // The arguments object is built on the receiving thread, so the UI handler sees
                // the flags and counters of this packet even if the shared fields have since
                // changed.
                var e = new SysStatusEventArgs
                {
                    StreamType = buffer[5],
                    GPSBadHealth = bGPSBadHealth,
                    GyroBadHealth = bGyroBadHealth,
                    AccelBadHealth = bAccel,
                    CompassBadHealth = bCompass,
                    BarometerBadHealth = bBarometer,
                    SensorsHealth = sensors_health,
                    SensorsEnable = sensors_enabled,
                    ErrorCount3 = sysstatus.errors_count3,
                    ErrorCount2 = sysstatus.errors_count2,
                    Drop_rate_comm = sysstatus.drop_rate_comm
                };
                RunOnUIThread((Action)delegate
                {
                    eventHandler(this, e);
                });
            }
        }

        /// <summary>
        /// 飞机状态数据报文包（VFR scale）
        /// </summary>
        /// <param name="buffer"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeVfrHudPacket(byte[] buffer)
        {
            // IsNewFCS picks the payload layout. Only the new layout supplies distance, so
            // FlightDistance2D keeps its last value for older controllers.
            if (IsNewFCS)
            {
                mavlink_vfr_hud_t hud = (mavlink_vfr_hud_t)MavlinkUtil.ByteArrayToStructure<mavlink_vfr_hud_t>(buffer, 6);
                groundspeed = hud.groundspeed;
                climbspeed = hud.climb;
                airspeed = hud.airspeed;
                altorigin = hud.alt;
                ch3percent = hud.throttle;
                heading = hud.heading;
                FlightDistance2D = hud.distance;
            }
            else
            {
                mavlink_vfr_hud_old_t hud = (mavlink_vfr_hud_old_t)MavlinkUtil.ByteArrayToStructure<mavlink_vfr_hud_old_t>(buffer, 6);
                groundspeed = hud.groundspeed;
                climbspeed = hud.climb;
                airspeed = hud.airspeed;
                altorigin = hud.alt;
                ch3percent = hud.throttle;
                heading = hud.heading;
            }

            RaiseReceiveDataStreamEventOnUIThread(buffer[5]);
        }

        /// <summary>
        /// Stores the result of TELL_COPTER and FILE_TRANS_MODE acknowledgements and raises their
        /// dedicated events on the UI thread. Other commands only reach the generic event.
        /// ReceivedCommandAck is called synchronously on the calling thread, not through
        /// RunOnUIThread, and only when invokeReceivedCommandEvent is true, which it is not by
        /// default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeCommandAckPacket(byte[] buffer, bool invokeReceivedCommandEvent = false)
        {
            mavlink_command_ack_t ack = MavlinkUtil.ByteArrayToStructure<mavlink_command_ack_t>(buffer, 6);
            switch ((MAV_CMD)ack.command)
            {
                // The result is stored before the event is queued, so a listener reading
                // tellcopter_result sees at least this packet's value.
                case MAV_CMD.TELL_COPTER:
                    {
                        tellcopter_result = ack.result;

                        MyRevTellCopterResultEvent eventHandler = ReceiveTellCopterResultEvent;
                        if (eventHandler != null)
                        {
                            RunOnUIThread((Action)delegate
                            {
                                eventHandler(this);
                            });
                        }
                        break;
                    }
                case MAV_CMD.FILE_TRANS_MODE:
                    {
                        filetransmode_result = ack.result;

                        MyRevFileTransResultEvent eventHandler = ReceiveFileTransResultEvent;
                        if (eventHandler != null)
                        {
                            RunOnUIThread((Action)delegate
                            {
                                eventHandler(this);
                            });
                        }
                        break;
                    }
            }
            // The generic acknowledgement event runs after the command-specific handling, for
            // every command, including the two cases above.
            var commandAckEventHandler = ReceivedCommandAck;
            if (commandAckEventHandler != null)
            {
                if (invokeReceivedCommandEvent)
                {
                    commandAckEventHandler(this, new CommandAckEventArgs
                    {
                        Command = (MAV_CMD)ack.command,
                        Result = (MAV_RESULT)ack.result
                    });
                }
            }
        }
    }
}
