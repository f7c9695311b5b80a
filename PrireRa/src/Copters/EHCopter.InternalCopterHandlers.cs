/*
 * Turns events from the wrapped _internalCopter link object into this copter's own properties and
 * events. Each handler copies fields from _internalCopter or from the event arguments onto this
 * object and then raises a matching event, so listeners read values that are already up to date.
 * RegisterInternalCopterEventHandlers attaches the handlers and
 * UnregisterInternalCopterEventHandlers detaches the same set. Packets the link does not process
 * are sent to Analyze* parsers by the message id at byte 5, and some ids are parsed only for one
 * IsNewFCS architecture. Battery percentage is either taken from the link or estimated from
 * voltage through a 20-sample moving average, and camera replies complete the pending tasks held
 * in _currentTask and _inquirCurrentTask.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using PrireRa.Geography;
using PrireRa.Models;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Copters {
    public partial class EHCopter : 
        CopterImplSharedPart,
        ICopter,
        ICopterStatus,
        IVisibleStatus,
        ILocation,
        ILocation2D,
        IAttitude,
        ICopterEvents,
        ICopterActions,
        ICopterActionsSharedByCopterManager,
        ICopterMissionActions,
        ICopterCommunication,
        INotifyPropertyChanged,
        IDisposable {

        /// <summary>
        /// Copies the three magnetometer offsets out of _internalCopter before raising
        /// SensorOffsetsReceived. A listener that reads MagOftX, MagOftY or MagOftZ inside its
        /// handler therefore sees the values from the packet that triggered the event. The sender
        /// argument is ignored, and the data always comes from _internalCopter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_ReceiveSensorOffsetsEvent(object sender) {
            this.MagOftX = _internalCopter.mag_ofs_x;
            this.MagOftY = _internalCopter.mag_ofs_y;
            this.MagOftZ = _internalCopter.mag_ofs_z;
            this.RaiseSensorOffsetsReceived(EventArgs.Empty);
        }

        /// <summary>
        /// Follows the same copy-then-raise order as the offset handler. The second magnetometer
        /// and accelerometer readings are stored on this object first, so ScaleImu2Received
        /// listeners read the current sample rather than the previous one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_ReceiveScaleImu2Event(object sender) {
            this.MagX2 = _internalCopter.mx2;
            this.MagY2 = _internalCopter.my2;
            this.MagZ2 = _internalCopter.mz2;
            this.AccX2 = _internalCopter.ax2;
            this.AccY2 = _internalCopter.ay2;
            this.AccZ2 = _internalCopter.az2;
            this.RaiseScaleImu2Received(EventArgs.Empty);
        }

        /// <summary>
        /// Turns one system status report into state on this object in a fixed order: sensor health
        /// flags, battery voltage, current and percentage, then the architecture-specific takeoff,
        /// return and failsafe fields. After that it raises SysStatusReceived and last updates the
        /// per-sensor lists. Any field that a given path does not touch keeps the value an earlier
        /// report left.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_ReceiveSysStatusEvent(object sender, PrireraCopter.SysStatusEventArgs e) {
            this.IsCompassBadHealth = e.CompassBadHealth;
            this.IsAccelBadHealth = e.AccelBadHealth;
            this.IsBarometerBadHealth = e.BarometerBadHealth;
            this.IsGyroBadHealth = e.GyroBadHealth;

            // --- 更新電池狀態 ---
            var apType = this.ApType;
            // Voltage and current scaling depends on the airframe. For STG16/STG8 a raw 2480
            // becomes 24.8 V and current is used as is. Other types divide by 1000 and 100, so
            // 24800 becomes 24.8 V. Unknown keeps the previous values.
            if (apType == ApType.BattlelineDrone) {
                // STG航機 把電壓/電流存在apErrorCount1和apErrorCount2（從ARM來的）
                if (CopterType == PrireRaCopterType.STG16 || CopterType == PrireRaCopterType.STG8) {
                    PowerBattery.Voltage = _internalCopter.battery_voltage / 100f;
                    PowerBattery.Current = _internalCopter.current_battery;
                } else if (CopterType != PrireRaCopterType.Unknown) { // fix #7316
                    PowerBattery.Voltage = _internalCopter.battery_voltage / 1000f;
                    PowerBattery.Current = _internalCopter.current_battery / 100f;
                }
            } else if (apType == ApType.PassengerDrone) {
                // EPD航機 把電壓/電流存在apErrorCount1和apErrorCount2（從ARM來的）
                PowerBattery.Voltage = _internalCopter.battery_voltage / 1000f;
                PowerBattery.Current = _internalCopter.current_battery / 100f;
            } else if (apType == ApType.LogisticsDrone) {
                // Logistics airframes scale voltage by 1000 but keep current unscaled, so raw
                // 24800 and 35 become 24.8 V and 35. An ApType outside these three branches leaves
                // voltage and current untouched.
                PowerBattery.Voltage = _internalCopter.battery_voltage / 1000f;
                PowerBattery.Current = _internalCopter.current_battery;
            }

            // A remaining value of 255 is treated as no percentage from the controller, so the
            // percentage is estimated from PowerBattery.Voltage instead. This must come after the
            // voltage assignment above, because CalcBatteryPer reads the voltage that was just
            // written.
            if (_internalCopter.battery_remaining == 255) {
                CalcBatteryPer();
            } else {
                PowerBattery.BatteryPer = _internalCopter.battery_remaining;
            }
            // Only the new architecture sets battery temperature here. The PCB temperature comes
            // from ErrorCount2 of the event, not from _internalCopter. On the old architecture
            // both keep their previous values.
            if (this.IsNewFCS) {
                PowerBattery.BatteryTemperature = _internalCopter.batteryTemperature;
                PowerBattery.BatteryPCBTemp = e.ErrorCount2;
            }

            if (IsNewFCS == false) { // 原有飞控架构 STG1，19
                if (FirmwareVersion.HasValue) {
                    // 22月11日之前的 ARM 版本
                    if (FirmwareVersion.Value >= 12308) {
                        CanTakeOff = e.SensorsHealth.CanTakeOff;
                    } else {
                        CanTakeOff = this.IsGpsAccurate
                            && !e.GPSBadHealth
                            && !e.GyroBadHealth
                            && !e.AccelBadHealth
                            && !e.CompassBadHealth
                            && !e.BarometerBadHealth;
                    }
                }
                // These low-battery, mission and timing fields are refreshed only on the old
                // architecture. On the new one they keep their last values.
                LowBatteryLand = e.SensorsHealth.LowbatteryLand;
                LowBatteryReturn = e.SensorsHealth.LowbatteryReturn;
                MissionOK = e.SensorsHealth.MissionOK;
                CanFlyTime = _internalCopter.canFlyTime;
                ReturnTime = _internalCopter.returnTime;
                LandTime = _internalCopter.landTime;
            } else {
                // 新飞控架构 ADS150
                FailSafeType = (FailSafeType)e.ErrorCount3;
                // For the five listed airframes, Mah is taken from returnTime. Every other type
                // gets a Mah of 0.
                if (CopterType == PrireRaCopterType.ADS150 ||
                    CopterType == PrireRaCopterType.STG1 ||
                    CopterType == PrireRaCopterType.DELTA12M ||
                    CopterType == PrireRaCopterType.ADS130 ||
                    CopterType == PrireRaCopterType.STG3) {
                    PowerBattery.Mah = (ushort)_internalCopter.returnTime;             // 航机返航最大功率
                } else {
                    PowerBattery.Mah = 0;
                }

                // Only bits 0, 4 and 5 of Drop_rate_comm survive the mask (49 is binary 110001)
                // before the cast to FailSafeType2.
                FailSafeType2 = (FailSafeType2)(e.Drop_rate_comm & 49);
            }
            // These three flags are updated on both architectures.
            IsTakingOff = e.SensorsHealth.IsTakingOff;
            ReturnFinished = e.SensorsHealth.ReturnFinished;
            ReturnLanding = e.SensorsHealth.ReturnLanding;

            // The event is raised before the sensor lists below are refreshed. A SysStatusReceived
            // listener that inspects GPSs, Barometers, Gyros, Accelerometers, Compasses or VisNavs
            // still sees the per-sensor state from the previous report.
            RaiseSysStatusReceived(
                 new SystemStatusReceivedEventArgs(
                     e.GPSBadHealth,
                     e.GyroBadHealth,
                     e.AccelBadHealth,
                     e.CompassBadHealth,
                     e.BarometerBadHealth));

            // Each list block runs only when the list holds at least as many entries as it writes,
            // so a shorter list is skipped as a whole. Slot 0 mirrors the main health flag. The
            // other slots take IsInstalled from SensorsEnable and IsBadHealthy from the inverted
            // SensorsHealth bit, with the slot-to-bit pairing fixed by index as written.
            if (this.GPSs.Count >= 2) {
                this.GPSs[0].IsBadHealthy = e.GPSBadHealth;
                this.GPSs[1].IsInstalled = e.SensorsEnable.OpticalFlow;
                this.GPSs[1].IsBadHealthy = !e.SensorsHealth.OpticalFlow;
            }

            if (this.Barometers.Count >= 2) {
                this.Barometers[0].IsBadHealthy = e.BarometerBadHealth;
                this.Barometers[1].IsInstalled = e.SensorsEnable.DifferentialPressure;
                this.Barometers[1].IsBadHealthy = !e.SensorsHealth.DifferentialPressure;
            }

            if (this.Radars.Count >= 1) {
                this.Radars[0].IsInstalled = e.SensorsEnable.MissionOK;
                this.Radars[0].IsBadHealthy = !e.SensorsHealth.MissionOK;
            }

            // Four gyro entries are required. With only three, none of them is updated, not even
            // slot 0.
            if (this.Gyros.Count >= 4) {
                this.Gyros[0].IsBadHealthy = e.GyroBadHealth;
                this.Gyros[1].IsInstalled = e.SensorsEnable.Gyro2;
                this.Gyros[1].IsBadHealthy = !e.SensorsHealth.Gyro2;
                this.Gyros[2].IsInstalled = e.SensorsEnable.DangerousCircle;
                this.Gyros[2].IsBadHealthy = !e.SensorsHealth.DangerousCircle;
                this.Gyros[3].IsInstalled = e.SensorsEnable.LowbatteryReturn;
                this.Gyros[3].IsBadHealthy = !e.SensorsHealth.LowbatteryReturn;
            }

            if (this.Accelerometers.Count >= 4) {
                this.Accelerometers[0].IsBadHealthy = e.AccelBadHealth;
                this.Accelerometers[1].IsInstalled = e.SensorsEnable.Accel2;
                this.Accelerometers[1].IsBadHealthy = !e.SensorsHealth.Accel2;
                this.Accelerometers[2].IsInstalled = e.SensorsEnable.AltitudeDifferencial;
                this.Accelerometers[2].IsBadHealthy = !e.SensorsHealth.AltitudeDifferencial;
                this.Accelerometers[3].IsInstalled = e.SensorsEnable.LowbatteryLand;
                this.Accelerometers[3].IsBadHealthy = !e.SensorsHealth.LowbatteryLand;
            }

            if (this.Compasses.Count >= 4) {
                this.Compasses[0].IsBadHealthy = e.CompassBadHealth;
                this.Compasses[1].IsInstalled = e.SensorsEnable.Mag2;
                this.Compasses[1].IsBadHealthy = !e.SensorsHealth.Mag2;
                this.Compasses[2].IsInstalled = e.SensorsEnable.AltitudeStall;
                this.Compasses[2].IsBadHealthy = !e.SensorsHealth.AltitudeStall;
                this.Compasses[3].IsInstalled = e.SensorsEnable.Mag4;
                this.Compasses[3].IsBadHealthy = !e.SensorsHealth.Mag4;
            }

            if (this.VisNavs.Count >= 2) {
                this.VisNavs[0].IsInstalled = e.SensorsEnable.VisNav1;
                this.VisNavs[0].IsBadHealthy = !e.SensorsHealth.VisNav1;
                this.VisNavs[1].IsInstalled = e.SensorsEnable.VisNav2;
                this.VisNavs[1].IsBadHealthy = !e.SensorsHealth.VisNav2;
            }
        }

        /// <summary>
        /// Runs for packets the link has already processed itself. Byte 5 of the raw frame is read
        /// as the message id, which is where a MAVLink v1 frame puts it (start, length, sequence,
        /// system, component, id). A frame shorter than six bytes would throw
        /// IndexOutOfRangeException here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_PacketHandled(object sender, PrireraCopter.PacketReceivedEventArgs e) {
            switch (e.Packet[5]) {
                case (byte)PrireRaMessageId.SYS_STATUS:
                    this.FailSafe = _internalCopter.failsafe;
                    if (this.IsNewFCS == false) { // 老架构没有遥.38的时候能知道电量包
                        // 老架构获取电量更新需要500ms到3秒 当获取到电量信息的消息时大于4表示超过4秒未更新电池电量信息
                        if ((this._hasBmsTimeForOldFs.AddSeconds(4)) < DateTime.Now) {
                            this.BMS.HasBmsError = false;
                        }
                    }
                    break;
                case (byte)PrireRaMessageId.MISSION_COUNT:
                    // MISSION_COUNT also has a case in InternalCopter_UnhandledPacketReceived,
                    // which parses the raw packet instead of reading WpCount from the link.
                    this.MissionCount = _internalCopter.WpCount;
                    break;
            }
        }

        /// <summary>
        /// Sends each packet the link did not process to the matching Analyze method, keyed by the
        /// message id at byte 5, and passes the raw bytes. Ids with no case are dropped, and
        /// EXTENT_SENSOR_MSG2 has an empty case, so it is dropped as well. INFO_BITS and
        /// EKFSAANUNAV are parsed only when IsNewFCS is false, while EH_HBU_INFO, EH_BMS_INFO and
        /// FENCE_DATA are parsed only when it is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_UnhandledPacketReceived(object sender, PrireraCopter.PacketReceivedEventArgs e) {
            switch (e.Packet[5]) {
                case (byte)PrireRaMessageId.HEARTBEAT:
                    this.AnalyzePrireRaHeartbeatPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.MISSION_ACK:
                    this.AnalyzeMissionAckPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.MISSION_COUNT:
                    this.AnalyzeMissionCountPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.MISSION_CURRENT:
                    this.AnalyzeMissionCurrentPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.MISSION_ITEM:
                    this.AnalyzeMissionItemPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.MISSION_ITEM_INT:
                    this.AnalyzeMissionItemIntPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.MISSION_REQUEST:

                    this.AnalyzeMissionRequestPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.INFO_BITS:
                    if (!this.IsNewFCS) // 新飞控架构保留作为传输三包的MsgID
                        this.AnalyzeInfoBitsPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.LOG_ENTRY:
                    this.AnalyzeLogEntryPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.LOG_DATA:
                    this.AnalyzeLogDataPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.COMMAND_LONG:
                    this.AnalyzeCommandLongPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.HWSTATUS:
                    this.AnalyzeHwStatusPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.HEARTBEAT2:
                    this.AnalyzePrireRaHeartbeat2Packet(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EKFSAANUNAV:
                    if (!this.IsNewFCS) // 新飞控架构保留作为传输三包的MsgID
                        this.AnalyzeEKFStatusReportPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.SERVO_OUTPUT_RAW:
                    this.AnalyzeServoOutputRawPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.GPS2RAW:
                    this.AnalyzeGPS2RawPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.RALLY_POINT:
                    this.AnalyzeRallyPointPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.PRIRERA_GPS_ACCURACY:
                    this.AnalyzePrireRaGPSAccuracyPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.OBSTACLE_DISTANCE:
                    this.AnalyzeObstaclesDistancePacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_SET_PAIR:
                    this.AnalyzeSetPairPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_Stream_1:
                    this.AnalyzePrireRaStream1Packet(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_BCU_INFO:
                    this.AnalyzeStgBcuInfoPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_ESC_INFO:
                    this.AnalyzeStgEscInfoPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_Stream_2:
                    this.AnalyzePrireRaStream2Packet(e.Packet);
                    break;

                case (byte)PrireRaMessageId.ENGINE_DATA:
                    this.AnalyzeEngineDataPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_BMS_MAX_V:
                    this.AnalyzePrireRaSTGBmsMaxVPacket(e.Packet);
                    break;

                case (byte)PrireRaMessageId.DEVICE_VERSION:
                    this.AnalyzeDeviceVersionPacket(e.Packet);
                    break;

                case (byte)PrireRaMessageId.EH_PMU:
                    // This id carries two payloads. When the numeric copter type equals 201 it is
                    // parsed as engine speed, and every other type uses the PMU parser.
                    if ((int)CopterType == 201) {
                        this.AnalyzeEngineSpeedPacket(e.Packet);
                    } else {
                        this.AnalyzePrireRaStgPmuPacket(e.Packet);
                    }
                    break;
                case (byte)PrireRaMessageId.HOME_POSITION:
                    this.AnalyzeGotHomePositionPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_HBU_INFO:
                    if (this.IsNewFCS) // 新飞控架构使用 2,1000 控制带电和急停
                        this.AnalyzeHBUStatePacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_BMS_INFO: // 新飞控架构使用 2,1000 心跳包通知 app 带电状态
                    if (this.IsNewFCS) // 新飞控架构使用 2,1000 心跳包通知 app 带电状态
                        this.AnalyzePrireRaStgBmsInfoPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_SELF_BCU_INFO:
                    this.AnalyzePrireRaSelfBcuInfoPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_SELF_BCU_ALARM:
                    this.AnalyzePrireRaSelfBcuAlarmPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EH_BMS_CHARGE_INFO:
                    this.AnalyzePrireRaBmsChargeInfoPacket(e.Packet);
                    break; ;
                case (byte)PrireRaMessageId.FENCE_DATA:
                    if (this.IsNewFCS) // 新飞控架构保留作为传输三包的MsgID
                        this.AnalyzePrireRaFenceDataPacket(e.Packet);
                    break;

                case (byte)PrireRaMessageId.EH_PCU_INFO:
                    this.AnalyzePrireRaStgPcuPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.GCS_LOOP_TEST:
                    this.AnalyzePrireRaGCSLoopTestPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.CCU_MSG:
                    this.AnalyzeCCUMsgPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EXTENT_SENSOR_MSG:
                    this.AnalyzeExtSensorMsgPacket(e.Packet);
                    break;
                case (byte)PrireRaMessageId.EXTENT_SENSOR_MSG2:
                    break;
            }
        }

        /// <summary>
        /// Takes a snapshot of length, response and status before overwriting them, because the
        /// change check after the copy compares old values with new ones. CameraStatusChanged fires
        /// only when one of those three differs, so a change in CameraCommand or HasBallCamera
        /// alone does not trigger it. CameraDownStreamReceived is raised on every packet.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_ReceiveCameraDownStreamEvent(object sender) {
            var cameralength = this.CameraLength;
            var cameraresp = this.CameraResponse;
            var camerastatus = this.CameraStatus;
            this.CameraLength = _internalCopter.cameralength;
            this.CameraCommand = (CameraCommand)_internalCopter.cameracommand;
            this.CameraResponse = (CameraResponseType)_internalCopter.cameraresponse;
            this.CameraStatus = (CameraStatusType)_internalCopter.camerastatus;
            this.HasBallCamera = _internalCopter.hasballcamera;
            if (cameralength != this.CameraLength ||
                cameraresp != this.CameraResponse ||
                camerastatus != this.CameraStatus) {
                this.RaiseCameraStatusChanged(EventArgs.Empty);
            }
            this.RaiseCameraDownStreamReceived(EventArgs.Empty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_ReceiveTellCopterResultEvent(object sender) {
            // Like the next few handlers, this stores the link's latest result on this object
            // first and then raises the event, so listeners read the value that arrived with it.
            this.Tellcopter_Result = _internalCopter.tellcopter_result;
            this.RaiseTellCopterResultReceived(EventArgs.Empty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_ReceiveFileTransResultEvent(object sender) {
            this.Filetransmode_Result = _internalCopter.filetransmode_result;
            this.RaiseFileTransResultReceived(EventArgs.Empty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_ReceiveEncapsulatedDataEvent(object sender) {
            this.Encapsulated_Data_Result = _internalCopter.encapsulated_data_result;
            this.RaiseEncapsulatedDataReceived(EventArgs.Empty);
        }
        /// <summary>
        /// Copies all five socket counters before raising SocketInfoReceived, so listeners read
        /// values from the same update.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_ReceiveSocketInfoEvent(object sender) {
            this.Min_Packet_Num = _internalCopter.min_packet_num;
            this.Max_Packet_Num = _internalCopter.max_packet_num;
            this.Last_Max_Seq = _internalCopter.last_max_seq;
            this.Packet_Count = _internalCopter.packet_count;
            this.SocketInfo_Check_Result = _internalCopter.check_result;

            this.RaiseSocketInfoReceived(EventArgs.Empty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InternalCopter_ReceiveSeatsInfoEvent(object sender) {
            this.Seats = _internalCopter.seats;
            this.Filled_Seats = _internalCopter.filled_seats;

            this.RaiseSeatsInfoReceived(EventArgs.Empty);
        }

        /// <summary>
        /// Wakes a thread that is waiting on a command acknowledgement. The result is stored in
        /// UserContext or _ccuSetResult before Set, so the waiting side reads the new value once it
        /// is released. When the signal object is null the ack is dropped. For STG_CCU, any result
        /// other than ACCEPTED counts as Declined, and acks for other commands are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalCopter_ReceivedCommandAck(object sender, PrireraCopter.CommandAckEventArgs e) {
            switch (e.Command) {
                case MAV_CMD.DO_SET_HOME:
                    if (_signalSetHomePosition != null) {
                        _signalSetHomePosition.UserContext = e.Result;
                        _signalSetHomePosition.Set();
                    }
                    break;
                case MAV_CMD.STG_CCU:
                    if (_signalCcu != null) {
                        _ccuSetResult = (e.Result == MAV_RESULT.ACCEPTED) ? CCUResultType.Accepted : CCUResultType.Declined;
                        _signalCcu.Set();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called once for each parameter value received. _startTimeGettingParamList is stamped
        /// again on each call, so it holds the arrival time of the latest parameter. ParamIndex is
        /// taken from the number of entries in _internalCopter.param rather than from the
        /// paramIndex argument, and ParamCount is the reported total.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalCopter_ReceiveParamEvent(object sender, string paramID, int paramIndex, int paramCount) {
            _startTimeGettingParamList = DateTime.Now;
            float? paramValue = _internalCopter.param[paramID];
            ParamIndex = _internalCopter.param.Count;
            ParamCount = paramCount;

            // ?.Invoke reads the delegate once, so a concurrent unsubscribe cannot leave a null call.
            _GotOneParamCallBack?.Invoke(paramID, paramValue);
        }

        /// <summary>
        /// Attaches every handler of this class to _internalCopter, and
        /// UnregisterInternalCopterEventHandlers must list the same pairs. Calling this twice
        /// without unregistering attaches each handler twice, and every event then runs twice. An
        /// override that adds subscriptions needs a matching override of the unregister method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void RegisterInternalCopterEventHandlers() {
            _internalCopter.GetLogDataEvent += new PrireraCopter.GetLogData(this.InternalCopter_GetLogDataEvent);
            _internalCopter.ReceiveDataStreamEvent += new PrireraCopter.MyRevEvent(this.InternalCopter_ReceiveDataStreamEvent);
            _internalCopter.ReceiveHeartBearEvent += new PrireraCopter.MyEventHandler(this.InternalCopter_ReceiveHeartBeatEvent);
            _internalCopter.ReceiveSensorEvent += new PrireraCopter.MyRevSensorEvent(this.InternalCopter_ReceiveSensorEvent);
            _internalCopter.ReceiveSysStatusEvent += new EventHandler<PrireraCopter.SysStatusEventArgs>(this.InternalCopter_ReceiveSysStatusEvent);
            _internalCopter.ConnectionBroken += new EventHandler(this.InternalCopter_ConnectionBroken);
            _internalCopter.PacketHandled += new EventHandler<PrireraCopter.PacketReceivedEventArgs>(this.InternalCopter_PacketHandled);
            _internalCopter.UnhandledPacketReceived += new EventHandler<PrireraCopter.PacketReceivedEventArgs>(this.InternalCopter_UnhandledPacketReceived);
            _internalCopter.ReceiveScaleImu2Event += new PrireraCopter.MyRevScaleImu2Event(this.InternalCopter_ReceiveScaleImu2Event);
            _internalCopter.ReceiveSensorOffsetsEvent += new PrireraCopter.MyRevSensorOffsetsEvent(this.InternalCopter_ReceiveSensorOffsetsEvent);
            _internalCopter.ReceiveTellCopterResultEvent += new PrireraCopter.MyRevTellCopterResultEvent(this.InternalCopter_ReceiveTellCopterResultEvent);
            _internalCopter.ReceiveFileTransResultEvent += new PrireraCopter.MyRevFileTransResultEvent(this.InternalCopter_ReceiveFileTransResultEvent);
            _internalCopter.ReceiveEncapsulatedDataEvent += new PrireraCopter.MyRevEncapsulatedDataEvent(this.InternalCopter_ReceiveEncapsulatedDataEvent);
            _internalCopter.ReceiveSocketInfoEvent += new PrireraCopter.MyRevSocketInfoEvent(this.InternalCopter_ReceiveSocketInfoEvent);
            _internalCopter.ReceiveSeatsInfoEvent += new PrireraCopter.MyRevSeatsInfoEvent(this.InternalCopter_ReceiveSeatsInfoEvent);
            _internalCopter.ReceiveCameraDownStreamEvent += new PrireraCopter.MyRevCameraDownStreamEvent(this.InternalCopter_ReceiveCameraDownStreamEvent);
            _internalCopter.ReceivedCameraTransReplyEvent += new EventHandler<CameraTransReplyEventArgs>(this.InternalCopter_ReceivedCameraTransReply);
            _internalCopter.CANDataReplied += new EventHandler<CANDataRepliedEventArgs>(OnCANDataReceived);
            _internalCopter.ReceivedCommandAck += new EventHandler<PrireraCopter.CommandAckEventArgs>(InternalCopter_ReceivedCommandAck);
        }

        /// <summary>
        /// Mirrors the registration list. A newly built delegate still removes the earlier one,
        /// because delegates compare equal by target and method. Removing a handler that is not
        /// attached does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UnregisterInternalCopterEventHandlers() {
            _internalCopter.GetLogDataEvent -= new PrireraCopter.GetLogData(this.InternalCopter_GetLogDataEvent);
            _internalCopter.ReceiveDataStreamEvent -= new PrireraCopter.MyRevEvent(this.InternalCopter_ReceiveDataStreamEvent);
            _internalCopter.ReceiveHeartBearEvent -= new PrireraCopter.MyEventHandler(this.InternalCopter_ReceiveHeartBeatEvent);
            _internalCopter.ReceiveSensorEvent -= new PrireraCopter.MyRevSensorEvent(this.InternalCopter_ReceiveSensorEvent);
            _internalCopter.ReceiveSysStatusEvent -= new EventHandler<PrireraCopter.SysStatusEventArgs>(this.InternalCopter_ReceiveSysStatusEvent);
            _internalCopter.ConnectionBroken -= new EventHandler(this.InternalCopter_ConnectionBroken);
            _internalCopter.PacketHandled -= new EventHandler<PrireraCopter.PacketReceivedEventArgs>(this.InternalCopter_PacketHandled);
            _internalCopter.UnhandledPacketReceived -= new EventHandler<PrireraCopter.PacketReceivedEventArgs>(this.InternalCopter_UnhandledPacketReceived);
            _internalCopter.ReceiveScaleImu2Event -= new PrireraCopter.MyRevScaleImu2Event(this.InternalCopter_ReceiveScaleImu2Event);
            _internalCopter.ReceiveSensorOffsetsEvent -= new PrireraCopter.MyRevSensorOffsetsEvent(this.InternalCopter_ReceiveSensorOffsetsEvent);
            _internalCopter.ReceiveTellCopterResultEvent -= new PrireraCopter.MyRevTellCopterResultEvent(this.InternalCopter_ReceiveTellCopterResultEvent);
            _internalCopter.ReceiveFileTransResultEvent -= new PrireraCopter.MyRevFileTransResultEvent(this.InternalCopter_ReceiveFileTransResultEvent);
            _internalCopter.ReceiveEncapsulatedDataEvent -= new PrireraCopter.MyRevEncapsulatedDataEvent(this.InternalCopter_ReceiveEncapsulatedDataEvent);
            _internalCopter.ReceiveSocketInfoEvent -= new PrireraCopter.MyRevSocketInfoEvent(this.InternalCopter_ReceiveSocketInfoEvent);
            _internalCopter.ReceiveSeatsInfoEvent -= new PrireraCopter.MyRevSeatsInfoEvent(this.InternalCopter_ReceiveSeatsInfoEvent);
            _internalCopter.ReceiveCameraDownStreamEvent -= new PrireraCopter.MyRevCameraDownStreamEvent(this.InternalCopter_ReceiveCameraDownStreamEvent);
            _internalCopter.ReceivedCameraTransReplyEvent -= new EventHandler<CameraTransReplyEventArgs>(this.InternalCopter_ReceivedCameraTransReply);
            _internalCopter.CANDataReplied -= new EventHandler<CANDataRepliedEventArgs>(OnCANDataReceived);
            _internalCopter.ReceivedCommandAck -= new EventHandler<PrireraCopter.CommandAckEventArgs>(InternalCopter_ReceivedCommandAck);
        }

        /// <summary>
        /// Sorts camera replies by the command byte in Data[0]. 0x90 finishes the pending command
        /// in _currentTask, and 0xD1 stores queried settings and finishes _inquirCurrentTask. A
        /// Data[1] of 0xC1 is a ball camera heartbeat, and any other reply is matched to a pending
        /// command by sequence number. Pending tasks run on this thread through RunSynchronously
        /// and are then cleared, so a repeated reply does not run them again. RunSynchronously
        /// needs a task that has not been started.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalCopter_ReceivedCameraTransReply(object sender, CameraTransReplyEventArgs e) {
            byte cmdid = e.Data[0];
            if (cmdid == 0x90) {//144
                if (_currentTask != null) {
                    byte returnCheckSum = e.Data[1];
                    // If Data[1] is neither value, the task still runs, with _result left at
                    // whatever it held before.
                    if (returnCheckSum == 0x51)//81
                    {
                        _result = DoCameraCommandResult.Success;
                    } else if (returnCheckSum == 0x61) {//97
                        _result = DoCameraCommandResult.Failed;
                    }
                    _currentTask.RunSynchronously();
                    _currentTask = null;
                }
            } else if (cmdid == 0xD1)//209
            {
                // Data[1] names the queried setting. Both resolutions come from Data[4]. The SD
                // card total and remaining sizes come from two 8-byte slices starting at offsets 5
                // and 13, so this branch needs at least 21 bytes of data.
                byte realPara = e.Data[1];
                if (realPara == 0x61)// 97
                {
                    CameraVideoResolution = e.Data[4];
                } else if (realPara == 0x82)//130
                  {
                    CameraPhotoResolution = e.Data[4];
                } else if (realPara == 0x22)//34
                  {
                    byte[] totalSize = new byte[8];
                    Array.Copy(e.Data, 5, totalSize, 0, 8);
                    CameraSdCardTotalSize = HandleByteArray(totalSize, 0);

                    byte[] remainSize = new byte[8];
                    Array.Copy(e.Data, 13, remainSize, 0, 8);
                    CameraSdCardRemainSize = HandleByteArray(remainSize, 0);
                }
                // The inquiry task always completes with Success, whichever setting was reported,
                // including none of the three.
                if (_inquirCurrentTask != null) {
                    _result = DoCameraCommandResult.Success;
                    _inquirCurrentTask.RunSynchronously();
                    _inquirCurrentTask = null;
                    _isPerformingCameraCommand = false;
                }
            } else if (e.Data[1] == 0xC1)//193
            {
                // The counter is a ulong but wraps at int.MaxValue: from int.MaxValue, the next
                // heartbeat sets it to 0 rather than int.MaxValue + 1.
                BallCameraHeartbeatCount = BallCameraHeartbeatCount + 1UL > int.MaxValue ? 0UL : BallCameraHeartbeatCount + 1UL;
                HasSdCard = (e.Data[4] == 1);

                // A connection error in Data[8] takes priority over the initializing flag in
                // Data[7]. The status is Normal only when both are clear.
                bool isInitializing = (e.Data[7] == 1);
                if (e.Data[8] == 1) {
                    CameraStatus = CameraStatusType.ConnectError;
                } else if (!isInitializing) {
                    CameraStatus = CameraStatusType.Normal;
                } else {
                    CameraStatus = CameraStatusType.Init;
                }
            } else if (e.Seq == _cameraSeq && _isPerformingCameraCommand && (_currentTask != null)) {
                if ((e.Data[3] == 0) || (e.Data[1] == 194)) {
                    _result = DoCameraCommandResult.Success;
                } else {
                    _result = DoCameraCommandResult.Failed;
                }
                _currentTask.RunSynchronously();
                _currentTask = null;
                _isPerformingCameraCommand = false;
            }
            //8,200
            if (e.ID != 254 || e.DataLength != 14) {
                this._cameraTransReplied?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Estimates the percentage from PowerBattery.Voltage when the controller sends none. Below
        /// 1 V it returns without touching the percentage or the sample buffer. The voltage selects
        /// a pack curve: 9 to 13.1 V uses 3S, 13.1 to 18 V uses 4S, 18 to 26.2 V uses 6S and 26.2
        /// to 52 V uses 12S. Each result then feeds a 20-slot moving average.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CalcBatteryPer() {
            float voltage_battery = PowerBattery.Voltage;

            if (voltage_battery < 1f)
                return;

            int tempPercentage;
            if (voltage_battery >= 9 && voltage_battery < 13.1) {
                tempPercentage = GetBattery3S(voltage_battery);
            } else if (voltage_battery >= 13.1 && voltage_battery < 18) {
                tempPercentage = GetBattery4S(voltage_battery);
            } else if (voltage_battery >= 18 && voltage_battery < 26.2) {
                tempPercentage = GetBattery6S(voltage_battery);
            } else if (voltage_battery >= 26.2 && voltage_battery < 52) {
                tempPercentage = GetBattery12S(voltage_battery);
            } else {
                // Outside those bands, only 5 to 9 V gets a linear scale from 7 V to 8.2 V through
                // ValueToPer. Any other voltage, for example 3 V or 60 V, leaves both bounds at 0,
                // so BatteryPer is set to 0 and the method returns without recording a sample. A
                // ValueToPer result of -1 has the same effect.
                float UpperV = 0;
                float LoweV = 0;
                if (voltage_battery > 5 && voltage_battery < 9) {
                    UpperV = 8.2f;
                    LoweV = 7;
                }

                tempPercentage = (int)ValueToPer(voltage_battery - LoweV, UpperV - LoweV);
                if (tempPercentage == -1 || UpperV == 0 || LoweV == 0) {
                    PowerBattery.BatteryPer = 0;
                    return;
                }
            }

            // The first 20 samples fill the buffer in order. After that, _batterySampleIndex
            // overwrites the oldest slot as a ring.
            if (_batterySampleCount < 20) {
                _batterySamples[_batterySampleCount] = tempPercentage;
                _batterySampleCount++;
            } else {
                _batterySamples[_batterySampleIndex] = tempPercentage;
                _batterySampleIndex++;
                if (_batterySampleIndex == 20) {
                    _batterySampleIndex = 0;
                }
            }

            // Sums only the filled slots, so during the first 20 calls the average covers fewer
            // samples.
            int i = 0;
            for (int i2 = 0; i2 < _batterySampleCount; i2++) {
                i = i + _batterySamples[i2];
            }

            // The count is at least 1 here because a sample was just stored, so the division never
            // has a zero divisor. Integer division truncates: samples of 80, 81 and 81 sum to 242
            // and average to 80.
            i = (short)(i / _batterySampleCount);

            // The average is published only from the 11th stored sample onward. Before that,
            // BatteryPer keeps its previous value, so the first ten estimates are collected but
            // not shown.
            if (_batterySampleCount > 10) {
                PowerBattery.BatteryPer = (byte)i;
            }

            // Caps the published percentage at 100.
            if (PowerBattery.BatteryPer > 100)
                PowerBattery.BatteryPer = 100;
        }

        /// <summary>
        /// Maps a 3S pack voltage to 0 to 100 percent with straight lines between five breakpoints,
        /// 25 percent per band. Each divisor equals the width of its band (11.71 - 11.35 = 0.36),
        /// and adding 0.5 before the int cast rounds to the nearest whole number. Example: 11.5 V
        /// gives 75 + 0.15 / 0.36 × 25 = 85.42, plus 0.5 is 85.92, which casts to 85. At 11.71 V or
        /// above it returns 100, and below 10.42 V it returns 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetBattery3S(float voltage_battery) {
            int tempPercentage;
            if (voltage_battery >= 11.71)
                tempPercentage = 100;
            else if (voltage_battery >= 11.35 && voltage_battery < 11.71)
                tempPercentage = (int)(75 + (voltage_battery - 11.350) / 0.3600000000000012 * 25 + 0.5);
            else if (voltage_battery >= 10.93 && voltage_battery < 11.35)
                tempPercentage = (int)(50 + (voltage_battery - 10.93) / 0.41999999999999993 * 25 + 0.5);
            else if (voltage_battery >= 10.6 && voltage_battery < 10.93)
                tempPercentage = (int)(25 + (voltage_battery - 10.6) / 0.33000000000000007 * 25 + 0.5);
            else if (voltage_battery >= 10.42 && voltage_battery < 10.6)
                tempPercentage = (int)(0 + (voltage_battery - 10.42) / 0.17999999999999972 * 25 + 0.5);
            else
                tempPercentage = 0;
            return tempPercentage;
        }
    }
}
