/*
 * Decodes one type of MAVLink telemetry packet into the copter's flight-time estimates and its
 * battery-management (BMS) alarm state. The method picks a payload layout from the copter type
 * and, for other models, from the firmware version. It copies the remaining-flight, return and
 * landing times. It then unpacks a 64-bit battery error word into the per-alarm fields of
 * BMS.ErrorsInfo, which are shared with the rest of the partial class. Finally it sets
 * BMS.HasBmsError and calls RaiseBatteryErrorOccurred when the word shows a fault, so the fields
 * are always filled in before any handler reads them.
 */
namespace PrireRa.Copters
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using PrireRa.Geography;
    using PrireRa.Models;
    using PrireRa.Protocols;
    using static PrireRa.Protocols.MAVLink;

    /// <summary>
    /// 表示无人机。
    /// </summary>
    public partial class EHCopter : CopterImplSharedPart
    {
        /// <summary>
        /// Parses one raw packet buffer in place, updating CanFlyTime, ReturnTime, LandTime and the
        /// BMS error state on this instance. How the error word is read depends on CopterType,
        /// FirmwareVersion and BMS.BMSVersion, so those must already be set before packets arrive.
        /// </summary>
        [SuppressMessage("Usage", "CC0052:Remove unread private members", Justification = "<挂起>")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzePrireRaStream1Packet(byte[] buffer)
        {
            // The two X52430_EL variants skip the firmware check and always use the stg layout in
            // the else branch, with its own field names and its own bit map for the error word.
            if (this.CopterType != PrireRaCopterType.X52430_EL && this.CopterType != PrireRaCopterType.X52430_EL_VB1)
            {
                dynamic prireraStream1;
                // The packet layout depends on firmware version. prireraStream1 is dynamic because
                // the two branches produce different struct types. The members read below
                // (bms_error, can_fly_time, return_time, land_time) are bound at run time, so
                // renaming one in either struct compiles but fails when this runs.
                if (this.FirmwareVersion < 0x05000100u)
                {
                    // Offset 6 skips the six-byte MAVLink v1 frame header, so the struct is read
                    // from the first payload byte.
                    prireraStream1 = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_stream1_t>(buffer, 6);
                }
                else
                {
                    prireraStream1 = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_stream1_stg_t>(buffer, 6);
                }

                ulong bmsError = prireraStream1.bms_error;
                // The raw word is stored as-is before any decoding, so consumers can still see
                // bits that have no named field here.
                this.BMS.ErrorsInfo.BMSErrorCode = bmsError;
                this.CanFlyTime = prireraStream1.can_fly_time;
                this.ReturnTime = prireraStream1.return_time;
                this.LandTime = prireraStream1.land_time;

                // In this layout each of bits 0 through 10 is a single flag. For example, bmsError
                // = 0x5 sets IsBatteryLow (bit 0) and IsBatteryDischargeCurrentOverload (bit 2)
                // and clears the rest.
                this.BMS.ErrorsInfo.IsBatteryLow = GetBitValueHelper.GetBitsAsUlong(bmsError, 0) != 0;
                // Unlike its neighbours, this field is an alarm level rather than a bool, so a set
                // bit 1 is reported as L3_SingleErrorFail.
                this.BMS.ErrorsInfo.IsBatteryCommunicationFailure = GetBitValueHelper.GetBitsAsUlong(bmsError, 1) != 0 ? BMSAlarmLevelType.L3_SingleErrorFail : BMSAlarmLevelType.None;
                this.BMS.ErrorsInfo.IsBatteryDischargeCurrentOverload = GetBitValueHelper.GetBitsAsUlong(bmsError, 2) != 0;
                this.BMS.ErrorsInfo.IsBatteryVoltageLow = GetBitValueHelper.GetBitsAsUlong(bmsError, 3) != 0;
                this.BMS.ErrorsInfo.IsBatterySingleVoltageLow = GetBitValueHelper.GetBitsAsUlong(bmsError, 4) != 0;
                this.BMS.ErrorsInfo.IsBatteryVoltageDifferenceTooLarge = GetBitValueHelper.GetBitsAsUlong(bmsError, 5) != 0;
                this.BMS.ErrorsInfo.IsBatteryTemperatureHigh = GetBitValueHelper.GetBitsAsUlong(bmsError, 6) != 0;
                this.BMS.ErrorsInfo.IsBatteryTemperatureLow = GetBitValueHelper.GetBitsAsUlong(bmsError, 7) != 0;

                this.BMS.ErrorsInfo.IsBatterySingleVoltageTerribleLow = GetBitValueHelper.GetBitsAsUlong(bmsError, 8) != 0;
                this.BMS.ErrorsInfo.IsBatteryVoltageDifferenceTooLargeBeforeTakeOff = GetBitValueHelper.GetBitsAsUlong(bmsError, 9) != 0;
                this.BMS.ErrorsInfo.IsBatteryTerribleLow = GetBitValueHelper.GetBitsAsUlong(bmsError, 10) != 0;

                // The mask 0x7FF covers exactly bits 0 to 10, the eleven flags decoded above, so
                // higher bits never count as an error. For example, bmsError = 0x800 stores a
                // nonzero BMSErrorCode but leaves HasBmsError false.
                this.BMS.HasBmsError = (bmsError & 0x7FF) != 0;

                if (this.BMS.HasBmsError)
                {
                    // The event is raised only after every field above has been written, so
                    // handlers see a consistent ErrorsInfo.
                    this.RaiseBatteryErrorOccurred(this.BMS.ErrorsInfo);
                }
            }
            else
            {
                // Here the error word is read from battery_problem_bits and the times from
                // remain_time and rtl_time, not from the field names used in the first branch.
                var prireraStream1Stg = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_stream1_stg_t>(buffer, 6);
                ulong bmsError = prireraStream1Stg.battery_problem_bits;

                this.CanFlyTime = prireraStream1Stg.remain_time;
                this.ReturnTime = prireraStream1Stg.rtl_time;
                this.LandTime = prireraStream1Stg.land_time;

                // The raw word is stored before decoding, as in the first branch.
                this.BMS.ErrorsInfo.BMSErrorCode = bmsError;

                // 目前只有新版手册更新解析BMS的报警信息，其他型号没有更新到最新版手册，解析以前的格式
                if (this.BMS.BMSVersion >= BMSVersionType.SheNzhenShengpu)
                {
                    // In this layout most alarms are two-bit fields, and calls passing true are
                    // annotated as two-bit reads. The field value is cast directly to the alarm
                    // level. For example, bits 0 to 1 = 0b10 gives IsBatteryAlmCellUt the enum
                    // value 2.
                    this.BMS.ErrorsInfo.IsBatteryAlmCellUt = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 0, true); //BIT0 -  BIT1
                    this.BMS.ErrorsInfo.IsBatteryAlmCellOt = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 2, true); //BIT2 -  BIT3
                    this.BMS.ErrorsInfo.IsBatteryAlmCellUv = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 4, true); //BIT4 -  BIT5
                    this.BMS.ErrorsInfo.IsBatteryAlmCellOv = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 6, true); //BIT6 -  BIT7
                    this.BMS.ErrorsInfo.IsBatteryAlmBattOv = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 8, true); //BIT8 -  BIT9
                    // These version checks compare enum members by their numeric order, so the
                    // order of SheNzhenShengpu, YiHangUpdated and Sichuan in BMSVersionType
                    // decides which fields are filled. Reordering that enum changes the decoding.
                    if (this.BMS.BMSVersion >= BMSVersionType.YiHangUpdated)
                    {
                        // Bits 10 to 11 mean a MOS temperature alarm on YiHangUpdated or later and
                        // a battery alarm on earlier versions. Only one of the two fields is
                        // written per packet, and the other keeps its previous value.
                        this.BMS.ErrorsInfo.IsMOSHighTemp = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 10, true); //BIT10-BIT11
                    }
                    else
                    {
                        this.BMS.ErrorsInfo.IsBatteryAlmBattDt = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 10, true); //BIT10-BIT11
                    }

                    this.BMS.ErrorsInfo.IsBatteryAlmBattDv = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 12, true); //BIT12-BIT13
                    // Single-bit alarms have no graded level: a set bit gives L3_SingleErrorFail
                    // and a clear bit gives None.
                    this.BMS.ErrorsInfo.IsBatteryAlmCellTbk = GetBitValueHelper.GetBitsAsUlong(bmsError, 14) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT14
                    this.BMS.ErrorsInfo.IsBatteryAlmCellLbk = GetBitValueHelper.GetBitsAsUlong(bmsError, 15) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT15

                    this.BMS.ErrorsInfo.IsBatteryAlmChrgOcs = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 16, true); //BIT16-BIT17
                    this.BMS.ErrorsInfo.IsBatteryAlmBattUc = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 18, true); //BIT18-BIT19
                    if (this.BMS.BMSVersion >= BMSVersionType.YiHangUpdated)
                    {
                        // As with bits 10 to 11, bits 20 to 21 go to a different field depending
                        // on the BMS version.
                        this.BMS.ErrorsInfo.IsSampleResisitorHighTemp = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 20, true); //BIT20-BIT21
                    }
                    else
                    {
                        this.BMS.ErrorsInfo.IsBatteryAlmBattOc = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 20, true); //BIT20-BIT21
                    }

                    this.BMS.ErrorsInfo.IsBatteryAlmBattUv = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 22, true); //BIT22-BIT23
                    // Bits 24 to 25 are decoded only up to Sichuan. For later versions
                    // IsBatteryAlmBsuOffline is not touched and keeps whatever it held before.
                    if (this.BMS.BMSVersion <= BMSVersionType.Sichuan)
                    {
                        this.BMS.ErrorsInfo.IsBatteryAlmBsuOffline = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 24, true); //BIT24-BIT25
                    }

                    this.BMS.ErrorsInfo.IsBatteryAlmDschOct = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 26, true); //BIT26-BIT27
                    this.BMS.ErrorsInfo.IsBatteryAlmChrgOct = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 28, true); //BIT28-BIT29
                    this.BMS.ErrorsInfo.IsBatteryAlmDschOcs = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 30, true); //BIT30-BIT31

                    if (this.BMS.BMSVersion <= BMSVersionType.Sichuan)
                    {
                        // Bit 32 follows the same upper bound on the BMS version as bits 24 to 25.
                        this.BMS.ErrorsInfo.IsBatteryAlmBmuFail = GetBitValueHelper.GetBitsAsUlong(bmsError, 32) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT32
                    }

                    if (this.BMS.BMSVersion >= BMSVersionType.YiHangUpdated)
                    {
                        // Bit 33 goes to IsMOSError on newer BMS versions and to
                        // IsBatteryAlmAuxFail otherwise.
                        this.BMS.ErrorsInfo.IsMOSError = GetBitValueHelper.GetBitsAsUlong(bmsError, 33) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT33
                    }
                    else
                    {
                        this.BMS.ErrorsInfo.IsBatteryAlmAuxFail = GetBitValueHelper.GetBitsAsUlong(bmsError, 33) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT33
                    }

                    this.BMS.ErrorsInfo.IsBatteryAlmPrechrgFail = GetBitValueHelper.GetBitsAsUlong(bmsError, 34) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT34
                    this.BMS.ErrorsInfo.IsBatteryAlmBsuFault = GetBitValueHelper.GetBitsAsUlong(bmsError, 35) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT35

                    if (this.BMS.BMSVersion >= BMSVersionType.YiHangUpdated)
                    {
                        // On newer versions, bits 36 to 39 are four separate one-bit timeout
                        // flags. In the other branch the same bits are read as two two-bit alarm
                        // fields.
                        this.BMS.ErrorsInfo.IsIICInterfaceTimeout = (byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 36) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT36
                        this.BMS.ErrorsInfo.IsSPIInterfaceTimeout = (byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 37) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT37
                        this.BMS.ErrorsInfo.IsSerailPortDownStreamTimeout = (byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 38) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT38
                        this.BMS.ErrorsInfo.IsSerialPortUpStreamTimeout = (byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 39) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT39
                    }
                    else
                    {
                        this.BMS.ErrorsInfo.IsBatteryAlmVcuOffline = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 36, true); //BIT36-BIT37
                        this.BMS.ErrorsInfo.IsBatteryAlmLeakOc = (BMSAlarmLevelType)(byte)GetBitValueHelper.GetBitsAsUlong(bmsError, 38, true); //BIT38-BIT39
                    }

                    //BIT40-BIT44保留
                    this.BMS.ErrorsInfo.IsBatteryVolDv = GetBitValueHelper.GetBitsAsUlong(bmsError, 45) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT45

                    // 以下两个是2019年新增的，AlmHallBreak在旧的手册上有
                    if (this.BMS.BMSVersion >= BMSVersionType.YiHangUpdated)
                    {
                        // On newer versions only bit 46 is decoded, and bit 47 is left unread.
                        this.BMS.ErrorsInfo.IsCurrentSensorError = GetBitValueHelper.GetBitsAsUlong(bmsError, 46) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT46
                    }
                    else
                    {
                        this.BMS.ErrorsInfo.IsBatteryAlmHallBreak = GetBitValueHelper.GetBitsAsUlong(bmsError, 46) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT46
                        this.BMS.ErrorsInfo.IsBatteryAlmHvrelFail = GetBitValueHelper.GetBitsAsUlong(bmsError, 47) == 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT47
                    }
                }
                else
                {
                    // This older-format path covers BMS versions below SheNzhenShengpu. The
                    // ternary sends a nonzero read to None and a zero read to L3_SingleErrorFail.
                    // For example, bits 0 to 1 = 0b00 gives IsBatteryAlmCellUt =
                    // L3_SingleErrorFail.
                    this.BMS.ErrorsInfo.IsBatteryAlmCellUt = GetBitValueHelper.GetBitsAsUlong(bmsError, 0, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT0
                    this.BMS.ErrorsInfo.IsBatteryAlmCellOt = GetBitValueHelper.GetBitsAsUlong(bmsError, 2, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT2
                    this.BMS.ErrorsInfo.IsBatteryAlmCellUv = GetBitValueHelper.GetBitsAsUlong(bmsError, 4, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT4
                    this.BMS.ErrorsInfo.IsBatteryAlmCellOv = GetBitValueHelper.GetBitsAsUlong(bmsError, 6, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT6
                    this.BMS.ErrorsInfo.IsBatteryAlmBattOv = GetBitValueHelper.GetBitsAsUlong(bmsError, 8, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT8
                    this.BMS.ErrorsInfo.IsBatteryAlmBattDt = GetBitValueHelper.GetBitsAsUlong(bmsError, 10, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT10
                    this.BMS.ErrorsInfo.IsBatteryAlmBattDv = GetBitValueHelper.GetBitsAsUlong(bmsError, 12, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT12
                    this.BMS.ErrorsInfo.IsBatteryAlmCellTbk = GetBitValueHelper.GetBitsAsUlong(bmsError, 14) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT14
                    this.BMS.ErrorsInfo.IsBatteryAlmCellLbk = GetBitValueHelper.GetBitsAsUlong(bmsError, 15) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT15

                    this.BMS.ErrorsInfo.IsBatteryAlmChrgOcs = GetBitValueHelper.GetBitsAsUlong(bmsError, 16, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT16
                    this.BMS.ErrorsInfo.IsBatteryAlmBattUc = GetBitValueHelper.GetBitsAsUlong(bmsError, 18, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT18
                    this.BMS.ErrorsInfo.IsBatteryAlmBattOc = GetBitValueHelper.GetBitsAsUlong(bmsError, 20, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT20
                    this.BMS.ErrorsInfo.IsBatteryAlmBattUv = GetBitValueHelper.GetBitsAsUlong(bmsError, 22, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT22
                    this.BMS.ErrorsInfo.IsBatteryAlmBsuOffline = GetBitValueHelper.GetBitsAsUlong(bmsError, 24, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT24
                    this.BMS.ErrorsInfo.IsBatteryAlmDschOct = GetBitValueHelper.GetBitsAsUlong(bmsError, 26, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT26
                    this.BMS.ErrorsInfo.IsBatteryAlmChrgOct = GetBitValueHelper.GetBitsAsUlong(bmsError, 28, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT28
                    this.BMS.ErrorsInfo.IsBatteryAlmDschOcs = GetBitValueHelper.GetBitsAsUlong(bmsError, 30, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT30
                    // In this older layout VcuOffline sits at bits 32 and up, while the newer
                    // layout puts it at bits 36 to 37, so the two bit maps cannot be merged.
                    this.BMS.ErrorsInfo.IsBatteryAlmVcuOffline = GetBitValueHelper.GetBitsAsUlong(bmsError, 32, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT32
                    this.BMS.ErrorsInfo.IsBatteryAlmBmuFail = GetBitValueHelper.GetBitsAsUlong(bmsError, 34) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT34
                    this.BMS.ErrorsInfo.IsBatteryAlmAuxFail = GetBitValueHelper.GetBitsAsUlong(bmsError, 35) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT35
                    this.BMS.ErrorsInfo.IsBatteryAlmPrechrgFail = GetBitValueHelper.GetBitsAsUlong(bmsError, 36) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT36
                    this.BMS.ErrorsInfo.IsBatteryAlmLeakOc = GetBitValueHelper.GetBitsAsUlong(bmsError, 37, true) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT37
                    this.BMS.ErrorsInfo.IsBatteryAlmBsuFault = GetBitValueHelper.GetBitsAsUlong(bmsError, 39) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT39
                    this.BMS.ErrorsInfo.IsBatteryAlmHallBreak = GetBitValueHelper.GetBitsAsUlong(bmsError, 46) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT46
                    this.BMS.ErrorsInfo.IsBatteryAlmHvrelFail = GetBitValueHelper.GetBitsAsUlong(bmsError, 47) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT47
                }

                //  以下部分是2019年新增的
                this.BMS.ErrorsInfo.IsPCUAlarmErr = GetBitValueHelper.GetBitsAsUlong(bmsError, 59) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT59
                // Bits 59 to 63 are decoded for every BMS version, using the same nonzero-to-None
                // mapping as the older path. Bit 63 sets IsBatteryCommunicationFailure, the same
                // field the first branch derives from bit 1.
                this.BMS.ErrorsInfo.IsPCUCommErr = GetBitValueHelper.GetBitsAsUlong(bmsError, 60) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT60
                this.BMS.ErrorsInfo.IsPMUAlarmErr = GetBitValueHelper.GetBitsAsUlong(bmsError, 61) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT61
                this.BMS.ErrorsInfo.IsPMUCommErr = GetBitValueHelper.GetBitsAsUlong(bmsError, 62) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT62
                this.BMS.ErrorsInfo.IsBatteryCommunicationFailure = GetBitValueHelper.GetBitsAsUlong(bmsError, 63) != 0 ? BMSAlarmLevelType.None : BMSAlarmLevelType.L3_SingleErrorFail; //BIT63

                // Because && binds tighter than ||, this reads as two version-specific tests. On
                // SheNzhenShengpu or later, the no-error word is 0x0000FFFFFFFFFFFF, and any other
                // value, including 0, counts as an error. On earlier versions, only 0 counts as no
                // error.
                if (this.BMS.BMSVersion >= BMSVersionType.SheNzhenShengpu && prireraStream1Stg.battery_problem_bits != 0x0000FFFFFFFFFFFF || this.BMS.BMSVersion < BMSVersionType.SheNzhenShengpu && prireraStream1Stg.battery_problem_bits != 0x000000000)
                {
                    this.BMS.HasBmsError = true;
                    // The event is raised on every packet that meets the condition. Nothing here
                    // compares against the previous HasBmsError, so a lasting fault raises it
                    // repeatedly.
                    this.RaiseBatteryErrorOccurred(this.BMS.ErrorsInfo);
                }
                else
                {
                    // Clearing the flag explicitly lets the error state drop back once a packet no
                    // longer reports a fault.
                    this.BMS.HasBmsError = false;
                }
            }
        }
    }
}
