/*
 * Decodes incoming MAVLink packets for the copter: each handler reads its struct from the byte
 * buffer at offset 6, where the payload starts after the six-byte MAVLink v1 header. The handlers
 * then take one of four paths. They copy fields into the copter's properties, pass mission data to
 * the mission reader or writer, raise events, or complete a pending wait by filling the signal's
 * UserContext before calling Set. The handlers share state: the BMS version set by the BMS info
 * packet decides how BCU and charge-info packets are read, and IsNewFCS picks the servo packet
 * layout. Packets carrying an index outside the target list are dropped.
 */
namespace PrireRa.Copters
{
    using PrireRa.Models;
    using PrireRa.Protocols;
    using static PrireRa.Protocols.MAVLink;
   using System;
   using System.Runtime.CompilerServices;

    partial class EHCopter
   {
      #region Private

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeMissionAckPacket(byte[] buffer)
      {
         // The ack's type is cast to the mission result enum. Every result except an
         // invalid-sequence report is passed on, so the mission writer is never told of an
         // invalid-sequence ack.
         MAV_MISSION_RESULT res = (MAV_MISSION_RESULT)MavlinkUtil.ByteArrayToStructure<mavlink_mission_ack_t>(buffer, 6).type;
         if (res != MAV_MISSION_RESULT.MAV_MISSION_INVALID_SEQUENCE)
         {
            _missionWriter.OnAckReceived(res);
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeDeviceVersionPacket(byte[] buffer)
      {
         var ack = MavlinkUtil.ByteArrayToStructure<mavlink_device_version_t>(buffer, 6);
         // Device 1 is handled only while a bootloader wait is pending. If no signal is pending,
         // the else-if then tests for device 2, so a device 1 packet is dropped. Other device
         // numbers are ignored.
         if (ack.device == 1 && null != _gotBoolLoaderSignal)
         {
            // The version is stored on the signal before Set, so the waiting side finds it as soon
            // as it wakes.
            _gotBoolLoaderSignal.UserContext = ack.version;
            _gotBoolLoaderSignal.Set();
         }
         else if (ack.device == 2)
         {
            PowerBattery.BatteryVersion = (int)ack.version;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeMissionCountPacket(byte[] buffer)
      {
         var cnt = MavlinkUtil.ByteArrayToStructure<mavlink_mission_count_t>(buffer, 6);
         // The count is kept in MissionCount and also handed to the mission reader.
         MissionCount = cnt.count;
         _missionReader.OnMissionCountReceived(cnt.count);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeMissionCurrentPacket(byte[] buffer)
      {
         var cur = MavlinkUtil.ByteArrayToStructure<mavlink_mission_current_t>(buffer, 6);
         CurrentMissionSeq = cur.seq;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeMissionItemPacket(byte[] buffer)
      {
         // This variant carries latitude, longitude and altitude as floats in x, y and z, so they
         // are copied without scaling, unlike the int variant below.
         var item = MavlinkUtil.ByteArrayToStructure<mavlink_mission_item_t>(buffer, 6);
         Mission mis = new Mission
         {
            Altitude = item.z,
            Command = (FlightCommand)item.command,
            Latitude = item.x,
            Longitude = item.y,
            Param1 = item.param1,
            Param2 = item.param2,
            Param3 = item.param3,
            Param4 = item.param4,
            Sequence = item.seq,
         };
         // The reader is called before the event is raised, so subscribers are notified only after
         // the reader has seen the item.
         _missionReader.OnMissionItemReceived(mis);
         this.RaiseMissionItemReceived(new MissionItemReceivedEventArgs(mis));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeMissionItemIntPacket(byte[] buffer)
      {
         // The int variant holds latitude and longitude as integers in degrees times 1e7. Dividing
         // by 1e7 gives degrees, e.g. 399123456 becomes 39.9123456, while z is copied as is.
         var item = MavlinkUtil.ByteArrayToStructure<mavlink_mission_item_int_t>(buffer, 6);
         Mission mis = new Mission
         {
            Altitude = item.z,
            Command = (FlightCommand)item.command,
            Latitude = item.x / 1e7,
            Longitude = item.y / 1e7,
            Param1 = item.param1,
            Param2 = item.param2,
            Param3 = item.param3,
            Param4 = item.param4,
            Sequence = item.seq,
         };
         _missionReader.OnMissionItemReceived(mis);
         this.RaiseMissionItemReceived(new MissionItemReceivedEventArgs(mis));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeMissionRequestPacket(byte[] buffer)
      {
         var req = MavlinkUtil.ByteArrayToStructure<mavlink_mission_request_t>(buffer, 6);
         // The writer receives the sequence number the vehicle asks for next.
         _missionWriter.OnMissionItemRequested(req.seq);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeSetPairPacket(byte[] buffer)
      {
         // Pairing is cleared before decoding, so any set-pair packet ends pairing whatever its
         // outcome. The event reports success only when pair equals 1, together with the receiver
         // and transmitter IDs.
         IsPairing = false;
         var pairPacket = MavlinkUtil.ByteArrayToStructure<mavlink_set_pair_t>(buffer, 6);
         this.RaisePairingCompleted(new PairingCompletedEventArgs(pairPacket.pair == 1, pairPacket.RxID, pairPacket.TxID));
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeCommandLongPacket(byte[] buffer)
      {
         var req = MavlinkUtil.ByteArrayToStructure<mavlink_command_long_t>(buffer, 6);
         // Only three command numbers are handled and any other is ignored. The decoded struct is
         // passed by reference to each handler.
         switch ((MAV_CMD)req.command)
         {
            // 获取 ID 指令的 ACK
            case MAV_CMD.GET_COPTER_ID:
               this.RaiseGotCopterId(ref req);
               break;

            case MAV_CMD.GET_FCU_ID:
               this.RaiseGotFcuId(ref req);
               break;

            case MAV_CMD.STG_CCU:
               this.InnerSetSignalForGettingCCU(ref req);
               break;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeStgBcuInfoPacket(byte[] buffer)
      {
         var packet = MavlinkUtil.ByteArrayToStructure<mavlink_stg_bcu_info_t>(buffer, 6);
         // INDEX picks the BCU entry, and an index outside the collection drops the packet
         // silently.
         if ((packet.INDEX >= 0) && (packet.INDEX < this.StgBcuInfo.BcuCollection.Count))
         {
            var bcu = this.StgBcuInfo.BcuCollection[packet.INDEX];
            // time_usec is in microseconds and a TimeSpan tick is 100 ns, so each microsecond is
            // ten ticks: 1,500,000 µs becomes 15,000,000 ticks, which is 1.5 s.
            bcu.BootTimeSpan = TimeSpan.FromTicks((long)packet.time_usec * 10);
            bcu.Soc = packet.SOC;
            bcu.Current = packet.CURR;
            bcu.Voltage = packet.VOL;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeStgEscInfoPacket(byte[] buffer)
      {
         var data = MavlinkUtil.ByteArrayToStructure<mavlink_stg_esc_info_t>(buffer, 6);
         // At most one ESC is updated, but the maxima below are recomputed over every entry even
         // when the index is out of range.
         if (data.INDEX >= 0 && data.INDEX < StgEscInfos.Count)
         {
            var esc = StgEscInfos[data.INDEX];
            esc.QCurrent = data.QCURR;
            esc.DCurrent = data.DCURR;
            esc.TemperatureEsc = data.TEMP1;
            esc.TemperatureMoto = data.TEMP2;
            esc.Voltage = data.VOL;
            esc.Rpm = data.RPM;
         }

         // Maxima start at zero and use strict greater-than. Ties therefore go to the lowest
         // index, and a set that is all zero or negative flags no ESC. Example: RPMs 0, 1200, 1200
         // flag index 1 only.
         Int32 maxRpm = 0, maxMotoTemp = 0, maxEscTemp = 0;
         int maxRpmIndex = -1, maxMotoTempIndex = -1, maxEscTempIndex = -1;
         for (int i = 0; i < StgEscInfos.Count; i++)
         {
            if (StgEscInfos[i].Rpm > maxRpm)
            {
               maxRpmIndex = i;
               maxRpm = StgEscInfos[i].Rpm;
            }
            // Each flag is cleared inside the loop and only the winner is set after it. This
            // leaves at most one flagged entry per quantity, and no stale flag from an earlier
            // packet.
            StgEscInfos[i].IsMaxRpm = false;


            if (StgEscInfos[i].TemperatureMoto > maxMotoTemp)
            {
               maxMotoTempIndex = i;
               maxMotoTemp = StgEscInfos[i].TemperatureMoto;
            }
            StgEscInfos[i].IsMaxMotoTemp = false;

            if (StgEscInfos[i].TemperatureEsc > maxEscTemp)
            {
               maxEscTempIndex = i;
               maxEscTemp = StgEscInfos[i].TemperatureEsc;
            }
            StgEscInfos[i].IsMaxEscTemp = false;
         }
         if (maxRpmIndex >= 0) StgEscInfos[maxRpmIndex].IsMaxRpm = true;
         if (maxMotoTempIndex >= 0) StgEscInfos[maxMotoTempIndex].IsMaxMotoTemp = true;
         if (maxEscTempIndex >= 0) StgEscInfos[maxEscTempIndex].IsMaxEscTemp = true;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaStream2Packet(byte[] buffer)
      {
         var packet = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_stream2_t>(buffer, 6);
         // The whole decoded struct is kept as the latest stream2 snapshot.
         _prireraStream2 = packet;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaSTGBmsMaxVPacket(byte[] buffer)
      {
         var data = MavlinkUtil.ByteArrayToStructure<mavlink_stg_bms_maxv_t>(buffer, 6);
         // Index and voltage of the lowest and highest cell are copied without scaling.
         this.MinCellIndex = data.mincell_index;
         this.MinCellVolt = data.mincell_volt;
         this.MaxCellIndex = data.maxcell_index;
         this.MaxCellVolt = data.maxcell_volt;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeHwStatusPacket(byte[] buffer)
      {
         var status = MavlinkUtil.ByteArrayToStructure<mavlink_hwstatus_t>(buffer, 6);
         // Board voltage and the I2C error count are stored raw.
         this.BoardVoltage = status.Vcc;
         this.I2CErrorCount = status.I2Cerr;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeEngineSpeedPacket(byte[] buffer)
      {
         var status = MavlinkUtil.ByteArrayToStructure<mavlink_engine_spd_t>(buffer, 6);
         this.CurrEnginRpm = status.measured_speed;
         this.TargEngineRpm = status.desired_speed;
         this.IgnitionState = (IgnitionStateType)(status.ial_step);
         // auto_ial packs three two-bit fields, and the masks keep each field in place without
         // shifting, so the enums compare against the unshifted bits. Example: 29 (binary 011101)
         // gives 29 & 3 = 1, 29 & 12 = 12, 29 & 48 = 16.
         this.AutoIgnitionState = (AutoIgnitionType)(status.auto_ial & 3);
         this.ThrottleState = (ThrottleStateType)(status.auto_ial & 12);
         this.FireChannelState = (FireChannelStateType)(status.auto_ial & 48);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeGotHomePositionPacket(byte[] buffer)
      {
         var item = MavlinkUtil.ByteArrayToStructure<mavlink_home_position_t>(buffer, 6);
         // The struct is always decoded, but it is used only while a home-position request is
         // waiting; otherwise it is dropped.
         if (null != _signalGetHomePosition)
         {
            // Latitude and longitude are degrees times 1e7 and altitude is in millimetres, so
            // 123456 becomes 123.456 m. The result is wrapped as a Waypoint mission.
            var mission = new Mission
            {
               Latitude = item.latitude / 1e7,
               Longitude = item.longitude / 1e7,
               Altitude = item.altitude / 1e3f,
               Command = FlightCommand.Waypoint,
            };

            _signalGetHomePosition.UserContext = mission;
            _signalGetHomePosition.Set();
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeEKFStatusReportPacket(byte[] buffer)
      {
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeHBUStatePacket(byte[] buffer)
      {
         var accelerometer = MavlinkUtil.ByteArrayToStructure<mavlink_hbu_state_t>(buffer, 6);

         // Reasons are cast straight to their enums. remote0 feeds the previous remote and remote1
         // the next one.
         this.SelfVoteFailedReason = (HotBackupVoteReasonType)accelerometer.self_vote_fail_items;
         this.PrevRemoteVoteFailedReason = (HotBackupVoteReasonType)accelerometer.remote0_vote_fail_items;
         this.NextRemoteVoteFailedReason = (HotBackupVoteReasonType)accelerometer.remote1_vote_fail_items;

         // Each flag is true only when its field is exactly 1, so any other value, not only 0,
         // reads false.
         this.IsMasterFC = (1 == accelerometer.is_master);
         this.HotBackupIndex = accelerometer.hbu_index;
         this.IsHotBackupStartupOK = (1 == accelerometer.startup_OK);
         this.IsHotBackupVoteEnabled = (1 == accelerometer.hbu_vote_enable);
         this.HotBackupTotal = accelerometer.hbu_total;
         this.MasterSwitchReason = (MasterSwitchType)accelerometer.master_switch_reason;
         this.MasterVoteFailedReason = (HotBackupVoteReasonType2)accelerometer.vote_fail_reason;
         this.IsPrevRemoteAlive = (1 == accelerometer.remote0_alive);
         this.IsNextRemoteAlive = (1 == accelerometer.remote1_alive);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaStgBmsInfoPacket(byte[] buffer)
      {
         var bms = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_stg_bms_info>(buffer, 6);
         // The whole alarm_index byte is stored, including the two version bits tested below.
         this.StgBcuInfo.AlarmIndex = bms.alarm_index;
         this.StgBcuInfo.AlarmLevel = (BMSAlarmLevelType)bms.alarm_level;
         this.StgBcuInfo.AverageVol = bms.average_vol;
         this.StgBcuInfo.BCUDischargingState = bms.bcu_discharging;
         this.StgBcuInfo.BCUState = (BMSStateType)bms.state;
         this.StgBcuInfo.BCUSwitchState = bms.bcu_switch;
         this.StgBcuInfo.BootTimestamp = bms.time_usec;
         this.StgBcuInfo.HealthScore = bms.health;
         this.StgBcuInfo.MaxTemp = bms.max_temp;
         this.StgBcuInfo.MinTemp = bms.min_temp;
         // Bit 7 of alarm_index marks a newer BMS, and bit 6 then tells Gen3 from Gen2; bit 6
         // alone still means Gen1. Example: 0xC5 gives Gen3, 0x85 gives Gen2 and 0x45 gives Gen1.
         // The version set here decides how later self-BCU and charge-info packets are read.
         if (0 != (bms.alarm_index & 0x80))
         {
            if (0 != (bms.alarm_index & 0x40))
            {
               this.BMS.BMSVersion = BMSVersionType.Gen3;
            }
            else
            {
               this.BMS.BMSVersion = BMSVersionType.Gen2;
            }
         }
         else
         {
            this.BMS.BMSVersion = BMSVersionType.Gen1;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeServoOutputRawPacket(byte[] buffer)
      {
         // IsNewFCS selects the struct layout. The new layout fills channels 1 to 8 only, so
         // channels 9 to 16 keep their previous values, while the old layout fills all 16.
         if (this.IsNewFCS)
         {
            var accelerometer = MavlinkUtil.ByteArrayToStructure<mavlink_servo_output_raw_t>(buffer, 6);
            this.Ch1ServOut = accelerometer.servo1_raw;
            this.Ch2ServOut = accelerometer.servo2_raw;
            this.Ch3ServOut = accelerometer.servo3_raw;
            this.Ch4ServOut = accelerometer.servo4_raw;
            this.Ch5ServOut = accelerometer.servo5_raw;
            this.Ch6ServOut = accelerometer.servo6_raw;
            this.Ch7ServOut = accelerometer.servo7_raw;
            this.Ch8ServOut = accelerometer.servo8_raw;
         }
         else
         {
            var servoOld = MavlinkUtil.ByteArrayToStructure<mavlink_servo_output_raw_t_old>(buffer, 6);
            this.Ch1ServOut = servoOld.servo1_raw;
            this.Ch2ServOut = servoOld.servo2_raw;
            this.Ch3ServOut = servoOld.servo3_raw;
            this.Ch4ServOut = servoOld.servo4_raw;
            this.Ch5ServOut = servoOld.servo5_raw;
            this.Ch6ServOut = servoOld.servo6_raw;
            this.Ch7ServOut = servoOld.servo7_raw;
            this.Ch8ServOut = servoOld.servo8_raw;
            this.Ch9ServOut = servoOld.servo9_raw;
            this.Ch10ServOut = servoOld.servo10_raw;
            this.Ch11ServOut = servoOld.servo11_raw;
            this.Ch12ServOut = servoOld.servo12_raw;
            this.Ch13ServOut = servoOld.servo13_raw;
            this.Ch14ServOut = servoOld.servo14_raw;
            this.Ch15ServOut = servoOld.servo15_raw;
            this.Ch16ServOut = servoOld.servo16_raw;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeGPS2RawPacket(byte[] buffer)
      {
         var gps = MavlinkUtil.ByteArrayToStructure<mavlink_gps2_raw_t>(buffer, 6);
         // At least two GPS entries are needed. dgps_numch is read as the index of the receiver in
         // use, so 0 marks the first receiver and 1 marks this second one.
         if (this.GPSs.Count >= 2)
         {
            if (this.GPSs[0] != null)
            {
               this.GPSs[0].IsInUsed = gps.dgps_numch == 0;
            }

            var gps2 = this.GPSs[1];
            if (gps2 != null)
            {
               // eph is divided by 100 to give HDOP and alt by 1000 to give elevation. Any packet
               // reaching this point marks the second receiver installed.
               gps2.GpsHdop = gps.eph / 100f;
               gps2.GpsFixType = (GpsFixType)gps.fix_type;
               gps2.Elevation = gps.alt / 1000f;
               gps2.SatCount = gps.satellites_visible;
               gps2.IsInUsed = gps.dgps_numch == 1;
               gps2.IsInstalled = true;

               // Accuracy and location are refreshed only when this receiver is the one in use.
               // Flight data is updated only when accuracy also holds.
               if (gps2.IsInUsed)
               {
                  this.IsGpsAccurate = this.MakeStateIfGPSAccurate(gps2);
                  if (this.IsGpsAccurate == true) this.UpdateFlightDataIfNeeded();
                  this.RaiseLocationChangedIfNeeded();
               }
            }

            // GPSIndexInUsed changes only for an index inside the list, so an out-of-range
            // dgps_numch keeps the earlier value.
            if (gps.dgps_numch < this.GPSs.Count)
            {
               this.GPSIndexInUsed = gps.dgps_numch;
            }
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeEngineDataPacket(byte[] buffer)
      {
         // Engine readings are copied field by field without scaling.
         var accelerometer = MavlinkUtil.ByteArrayToStructure<mavlink_engine_data_t>(buffer, 6);
         this.Engine.AirPressure = accelerometer.air_pressure;
         this.Engine.EngineSpeed = accelerometer.engine_spd;
         this.Engine.FuelPressure = accelerometer.fuel_pressure;
         this.Engine.FuelQty = accelerometer.fuel_qty;
         this.Engine.OilPressure = accelerometer.oil_pressure;
         this.Engine.OilTemp = accelerometer.oil_temp;
         this.Engine.Voltage = accelerometer.voltage;
         this.Engine.WaterTemp = accelerometer.water_temp;
         this.Engine.PropellerSpeed = accelerometer.propeller_spd;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaSelfBcuInfoPacket(byte[] buffer)
      {
         // The layout follows the BMS version set by the BMS info packet. Gen2 and Gen3 share the
         // g2 struct, which adds MOS and resistor temperatures and health; Gen1 uses the shorter
         // struct. A version below Gen1 drops the packet.
         if (this.BMS.BMSVersion >= BMSVersionType.Gen2)
         {
            var bms = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_bms_bcu_t_g2>(buffer, 6);
            if ((bms.index >= 0) && (bms.index < this.StgBcuInfo.BcuCollection.Count))
            {
               var bcu = this.StgBcuInfo.BcuCollection[bms.index];
               bcu.BootTimeSpan = TimeSpan.FromTicks((long)bms.time_usec * 10);
               bcu.Soc = bms.SOC;
               bcu.MinCellTemp = bms.min_cell_temp;
               bcu.MaxCellTemp = bms.max_cell_temp;
               bcu.MinCellVolt = bms.min_cell_voltage;
               bcu.MaxCellVolt = bms.max_cell_voltage;
               bcu.Current = bms.current;
               bcu.Voltage = bms.voltage;
               bcu.MaxMosTemp = bms.max_mostemp;
               bcu.MaxSmplResisitorTemp = bms.max_restemp;
               bcu.Health = bms.health;
            }
         }
         else if (this.BMS.BMSVersion >= BMSVersionType.Gen1)
         {
            var bms = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_bms_bcu_t>(buffer, 6);
            if ((bms.index >= 0) && (bms.index < this.StgBcuInfo.BcuCollection.Count))
            {
               var bcu = this.StgBcuInfo.BcuCollection[bms.index];
               bcu.BootTimeSpan = TimeSpan.FromTicks((long)bms.time_usec * 10);
               bcu.Soc = bms.SOC;
               bcu.MinCellTemp = bms.min_cell_temp;
               bcu.MaxCellTemp = bms.max_cell_temp;
               bcu.MinCellVolt = bms.min_cell_voltage;
               bcu.MaxCellVolt = bms.max_cell_voltage;
               bcu.Current = bms.current;
               bcu.Voltage = bms.voltage;
            }
         }
      }


      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaSelfBcuAlarmPacket(byte[] buffer)
      {
         // An alarm is stored only for an index inside the BCU collection.
         var bms = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_bms_alarm>(buffer, 6);
         if ((bms.index >= 0) && (bms.index < this.StgBcuInfo.BcuCollection.Count))
         {
            var bcu = this.StgBcuInfo.BcuCollection[bms.index];
            bcu.AlarmLevel = (BMSAlarmLevelType)bms.alarm_level;
            bcu.AlarmFlag = bms.alarm_flag;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaBmsChargeInfoPacket(byte[] buffer)
      {
         var bms = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_bms_charge_info>(buffer, 6);
         // The four time values are copied whatever the version.
         this.StgBcuInfo.AlreadyChargeTime = bms.already_charge_time;
         this.StgBcuInfo.AlreadyDischargeTime = bms.already_discharge_time;
         this.StgBcuInfo.RemainChargeTime = bms.remain_charge_time;
         this.StgBcuInfo.RemainDischargeTime = bms.remain_discharge_time;
         // State codes 0 to 3 mean different things on Gen3 than on older versions. Any code
         // outside 0 to 3 leaves ChargeState unchanged.
         if (this.BMS.BMSVersion >= BMSVersionType.Gen3)
         {
            switch (bms.state)
            {
               case 0: this.StgBcuInfo.ChargeState = ChargeStateType.NoChargingOrRising; break;
               case 1: this.StgBcuInfo.ChargeState = ChargeStateType.ChargeRelay; break;
               case 2: this.StgBcuInfo.ChargeState = ChargeStateType.PreCharge; break;
               case 3: this.StgBcuInfo.ChargeState = ChargeStateType.ChargeFET; break;
            }

         }
         else
         {
            switch (bms.state)
            {
               case 0: this.StgBcuInfo.ChargeState = ChargeStateType.NoChargingOrRising; break;
               case 1: this.StgBcuInfo.ChargeState = ChargeStateType.NormalCharging_Precharge; break;
               case 2: this.StgBcuInfo.ChargeState = ChargeStateType.FulledCharging_PostCharge; break;
               case 3: this.StgBcuInfo.ChargeState = ChargeStateType.Discharging; break;
            }
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaFenceDataPacket(byte[] buffer)
      {
         var fence = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_fence_data_t>(buffer, 6);
         // Only fence type 0 is used, reported as a target position. Latitude and longitude are
         // divided by 1e7 and altitude by 100.
         if (fence.type == 0)
         {
            this.RaiseTargetPositionChanged(new TargetPositionEventArgs(fence.lat / 1e7f, fence.lng / 1e7f, fence.alt / 1e2f));
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeRallyPointPacket(byte[] buffer)
      {
         // The packet is decoded only while a rally-point request waits. Latitude and longitude
         // are divided by 1e7 and altitude is copied unscaled, and UserContext is filled before
         // Set wakes the waiter.
         if (null != _signalGetRallyPoint)
         {
            var rallyPoint = MavlinkUtil.ByteArrayToStructure<mavlink_rally_point_t>(buffer, 6);
            _signalGetRallyPoint.UserContext = new Mission
            {
               Latitude = rallyPoint.lat / 1e7f,
               Longitude = rallyPoint.lng / 1e7f,
               Altitude = rallyPoint.alt,
            };

            _signalGetRallyPoint.Set();
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaStgPmuPacket(byte[] buffer)
      {
         var packet = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_stg_pmu_t>(buffer, 6);
         // Every in-range PMU packet marks that unit installed and in use, and health 0 marks it
         // unhealthy. An index outside the list drops the packet.
         if ((packet.index < this.PMUs.Count) && (packet.index >= 0))
         {
            var pmu = this.PMUs[packet.index];
            pmu.AlarmBits = packet.alarm_bits;
            pmu.AlarmLevel = (BMSAlarmLevelType)packet.alarm_level;
            pmu.AvgCellVoltage = packet.avg_cell_voltage;
            pmu.BmsState = (BMSStateType)packet.bms_state;
            pmu.BoardTemp = packet.board_temp;
            pmu.CellTemp = packet.cell_temp;
            pmu.CellVoltageDiff = packet.cell_voltage_diff;
            pmu.ChargeState = (ChargeStateType)packet.charge_state;
            pmu.Current = packet.current;
            pmu.Cycle = packet.cycle;
            pmu.Heartbeat = packet.heartbeat;
            pmu.MAh = packet.mah;
            pmu.MaxCellVoltage = packet.max_cell_voltage;
            pmu.MinCellVoltage = packet.min_cell_voltage;
            pmu.RemainChargeTime = packet.remain_charge_time;
            pmu.RemainDischargeTime = packet.remain_discharge_time;
            pmu.Soc = packet.soc;
            pmu.Soh = packet.soh;
            pmu.SwitchState = packet.switch_state;
            pmu.Voltage = packet.voltage;
            pmu.IsBadHealthy = packet.health == 0;
            pmu.IsInstalled = true;
            pmu.IsInUsed = true;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaStgPcuPacket(byte[] buffer)
      {
         var packet = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_stg_pcu_t>(buffer, 6);
         // An out-of-range index drops the packet, and health 0 marks the unit unhealthy.
         if ((packet.index < this.PCUs.Count) && (packet.index >= 0))
         {
            var pcu = this.PCUs[packet.index];
            pcu.InputVoltage = packet.input_voltage;
            pcu.OutputVoltage = packet.output_voltage;
            pcu.Current = packet.current;
            pcu.Temperature = packet.temperature;
            pcu.State = pcu.State;
            pcu.IsBadHealthy = packet.health == 0;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaGPSAccuracyPacket(byte[] buffer)
      {
         var packet = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_gps_accuracy_t>(buffer, 6);
         // The entry must be in range and not null. Only the first three cno values are copied.
         if ((packet.index < this.GPSs.Count) && (packet.index >= 0))
         {
            var gps = this.GPSs[packet.index];
            if (null != gps)
            {
               gps.HorizontalAccuracy = packet.hacc;
               gps.VerticalAccuracy = packet.vacc;
               gps.CNOValue1 = packet.cno[0];
               gps.CNOValue2 = packet.cno[1];
               gps.CNOValue3 = packet.cno[2];
            }
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzePrireRaGCSLoopTestPacket(byte[] buffer)
      {
         // The decoded packet becomes the latency signal's context before Set, so the waiter can
         // read it on waking.
         var data = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_gcs_loop_test_t>(buffer, 6);
         _signalCmmLatency.UserContext = data;
         _signalCmmLatency.Set();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AnalyzeCCUMsgPacket(byte[] buffer)
      {
         var data = MavlinkUtil.ByteArrayToStructure<mavlink_ccu_msg_t>(buffer, 6);
         // The CCU payload is passed on with its length and CAN id, without being read here.
         this.RaiseCCUDataReceived(new CCUDataReceivedEventArgs(data.data, data.len, data.can_id));
      }

      #endregion Private
   }
}
