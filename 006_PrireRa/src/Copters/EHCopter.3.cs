using static PrireRa.Protocols.MAVLink;
using PrireRa.Communication;
using System;

using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PrireRa.FileTransfer;
using PrireRa.Protocols.MavlinkAdapation.URCS_Mini;

namespace PrireRa.Copters {
    public partial class EHCopter : CopterImplSharedPart,
        ICopter,
        ICopterStatus,
        IVisibleStatus,
        ICopterEvents,
        ICopterActions,
        ICopterActionsSharedByCopterManager,
        ICopterMissionActions,
        ICopterCommunication {

        public Task<FileTransferResult> SendFileAsync(FileType fileType, string filename, int millisecondsTimeout, IProgress<ProgressReport> progress) {
            return _fileSender.SendFileAsync(fileType, filename, millisecondsTimeout, progress);
        }
        public Task<FileTransferResult> SendOTAFileAsync(string filename, ushort boardNum, string SNCode, int[] fileSizes, int millisecondsTimeout, IProgress<ProgressReport> progress) {
            return _fileSender.SendOTAFileAsync(filename, boardNum, SNCode, fileSizes, millisecondsTimeout, progress);
        }

        public void CancelFileSending() {
            _fileSender.Cancel();
        }

        #region 实现 ICopterConfig
        /// <summary>
        /// With no internal copter the getter falls back to 1500 and the setter drops the value
        /// without raising PropertyChanged, so a write before the internal copter exists is lost.
        /// </summary>
        public override ushort ChannelTrimValue {
            get {
                if (_internalCopter != null)
                    return _internalCopter.ChannelTrimValue;
                return 1500;
            }
            set {
                if (_internalCopter != null) {
                    _internalCopter.ChannelTrimValue = value;
                    RaisePropertyChanged(nameof(ChannelTrimValue));
                }

            }
        }
        /// <summary>
        /// Falls back to 1900 when there is no internal copter; writes are ignored in that case, as
        /// for ChannelTrimValue.
        /// </summary>
        public override ushort ChannelMaxValue {
            get {
                if (_internalCopter != null)
                    return _internalCopter.ChannelMaxValue;
                return 1900;
            }
            set {
                if (_internalCopter != null) {
                    _internalCopter.ChannelMaxValue = value;
                    RaisePropertyChanged(nameof(ChannelMaxValue));
                }
            }
        }
        /// <summary>
        /// Falls back to 1100 when there is no internal copter; writes are ignored in that case, as
        /// for ChannelTrimValue.
        /// </summary>
        public override ushort ChannelMinValue {
            get {
                if (_internalCopter != null)
                    return _internalCopter.ChannelMinValue;
                return 1100;
            }
            set {
                if (_internalCopter != null)
                {
                    _internalCopter.ChannelMinValue = value;
                    RaisePropertyChanged(nameof(ChannelMinValue));
                }

            }
        }
        #endregion


        #region ICopterCommunication
        /// <summary>
        /// 连接(底层通信系统)：TCP/UDP/COM/RF/...
        /// </summary>
        public IConnection Connection {
            get => _internalCopter.Connection;
            set => _internalCopter.Connection = value;
        }
        #endregion

        /// <summary>
        /// 累积飞行2d距离 (单位米)
        /// </summary>
        public double FlightDistance2D {
            get { return _FlightDistance2D; }
            protected set { Set(nameof(FlightDistance2D), ref this._FlightDistance2D, value); }
        }

        /// <summary>
        /// 编号
        /// </summary>
        public string Id {
            get { return _internalCopter.Id; }
            set { _internalCopter.Id = value; }
        }


        /// <summary>
        /// 数据通道目标系统ID
        /// </summary>
        byte TargetSystem { get { return _internalCopter.sysid; } }
        /// <summary>
        /// 数据通道目标组件ID
        /// </summary>
        byte TargetComponent { get { return _internalCopter.compid; } }



        /// <summary>
        /// These events forward their subscriptions straight to the backing delegates awm and awn.
        /// </summary>
        public event EventHandler GotLogData {
            add { awm += value; }
            remove { awm -= value; }
        }

        public event EventHandler<CameraTransReplyEventArgs> CameraTransReplied {
            add { awn += value; }
            remove { awn -= value; }
        }


        /// <summary>
        /// Order matters: the internal copter must exist before its event handlers are registered
        /// and before the mission reader, mission writer and file sender are configured, and the
        /// main loop is built last over the fully wired instance.
        /// </summary>
        public EHCopter(IConnection connection, bool autoSendHeartbeat = true, bool autoRequestData = true) {
            _internalCopter = new PrireraCopter(connection, autoSendHeartbeat, autoRequestData);

            RegisterInternalCopterEventHandlers();

            ConfigureMissionReader();
            ConfigureMissionWriter();
            ConfigureFileSender();

            _mainLoop = new MainLoop(this);

        }
        /// <summary>
        /// Handlers are unregistered before the connection is closed so that no event from the
        /// internal copter reaches this instance while it is being torn down. Only a UDP connection
        /// is also disposed here; other connection types are only closed.
        /// </summary>
        public override void Dispose() {
            base.Dispose();


            UnregisterInternalCopterEventHandlers();

            Connection.Close();

            if (Connection is UdpConnection UDPConnection)
            {
                UDPConnection.Dispose();
            }

            ReleaseFileSender();
        }



        /// <summary>
        /// DesiredState is recomputed from the new source's mode, so source must not be null.
        /// </summary>
        public void UpdateAvatarSource(IAvatarSource source)
        {
            AvatarSource = source;
            DesiredState = GetDesiredStateFromAvatarMode(source.AvatarMode);
        }
        /// <summary>
        /// 连接飞行器
        /// </summary>
        /// <param name="type">适配器类型</param>
        /// <returns>连接成功</returns>
        public virtual async Task ConnectAsync(AdaptationType type = AdaptationType.MavLink) {
            await _internalCopter.ScanFreqChannelAsync();
            SignalPrireraError(ClientError.NoError);
            switch (type) {
                case AdaptationType.MavLink:
                    break;
                case AdaptationType.ZigBee:
                    SignalPrireraError(ClientError.ConnectError);

                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Unlike the overload with a type, a scan failure is caught: it reports ConnectError and
        /// returns without raising, so the caller learns of the failure only through the signalled
        /// error.
        /// </summary>
        public virtual async Task ConnectAsync() {
            try {
                await _internalCopter.ScanFreqChannelAsync();
            } catch (Exception e) {

                SignalPrireraError(ClientError.ConnectError);
                Console.WriteLine(e);
                return;
            }
            SignalPrireraError(ClientError.NoError);

        }

        /// <summary>
        /// 与飞行器断开
        /// </summary>
        public virtual async Task DisconnectAsync() {
            await _internalCopter.Disconnect();
        }



        /// <summary>
        /// The flags go out in the order yaw, altitude, facing, which differs from the parameter
        /// order; keep that order when editing. Each bool is sent as 1 or 0 as a float.
        /// </summary>
        public override async Task FollowAsync(IVisibleStatus target, bool keepYawDiff = false, bool keepFacingTarget = true, bool keepAltDiff = true) {
            await _internalCopter.DoCommandAsync(MAV_CMD.DO_FOLLOW, Convert.ToSingle(keepYawDiff), Convert.ToSingle(keepAltDiff), Convert.ToSingle(keepFacingTarget), target.Latitude, target.Longitude, target.Altitude, target.AltReference);
        }


        //无人机，请上报所有数据
        public async Task GetCopterDataAsync() {
            // Requests every stream id from 0 to 254 at rate 5 with start flag 1; the byte counter
            // stops before 0xFF, so id 255 is never sent and the loop cannot wrap around forever.
            for (byte i = 0; i < 0xFF; i++)
            {
                await _internalCopter.mavlink_msg_request_data_stream_send(i, 5, 1);
            }
        }

        /// <summary>
        /// Mirror of GetCopterDataAsync: same id range 0 to 254, but start flag 0 asks each stream
        /// to stop.
        /// </summary>
        public async Task StopAllCopterDataAsync() {
            for (byte i = 0; i < 0xFF; i++)
            {
                await _internalCopter.mavlink_msg_request_data_stream_send(i, 5, 0);
            }
        }
        public async Task RequestSpecialDataAsync(byte datastreamid, byte rate) {
            await _internalCopter.mavlink_msg_request_data_stream_send(datastreamid, rate, 1);
        }

        /// <summary>
        /// Get the specified ground control station parameter
        /// </summary>
        /// <returns>The parameter value</returns>

        public virtual async Task<float> GetParamAsync(string paramName, int millisecondsTimeout = -1) {
            // Throws UnoperationableException unless AvatarMode is Controlled; the other methods
            // that perform this check follow the same rule.
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();

            return await _internalCopter.getWKParamAsync(paramName, millisecondsTimeout);
        }

        /// <summary>
        /// Unlocks the copter motor
        /// </summary>
        public async Task UnlockAsync() {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();

            await _internalCopter.mavlink_msg_command_long_send(MAV_CMD.COMPONENT_ARM_DISARM, 1);
        }

        /// <summary>
        /// Locks the copter motor
        /// </summary>
        public async Task LockAsync() {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();

            await _internalCopter.mavlink_msg_command_long_send(MAV_CMD.COMPONENT_ARM_DISARM, 0);
        }

        public async Task SendFileInfoAsync(float filetype, float operatecode, float packetnumber, float filesizelow, float filesizehigh, float crcLow, float crcHigh) {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();

            await _internalCopter.DoCommandAsync(MAV_CMD.TELL_COPTER_FILE_TYPE,
                 filetype,
                 operatecode,
                 packetnumber,
                 filesizelow,
                 filesizehigh, crcLow, crcHigh);
        }


        public async Task SendFileTransModeAsync(float filetransmode) {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();

            await _internalCopter.DoCommandAsync(MAV_CMD.INDICATE_COPTER_TRANS_FILE_MODE,
                 filetransmode, 0, 0,
                 0,
                 0, 0, 0);
        }

        /// <summary>
        /// OTA Functions
        /// </summary>
        public async Task SendSocketInfoAsync(ushort min_packet_num, ushort max_packet_num, ushort last_max_seq, byte packet_count, byte check_result) {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();

            await _internalCopter.mavlink_msg_socket_info_send(min_packet_num, max_packet_num, last_max_seq, packet_count, check_result);
        }

        public async Task CheckSocketInfoAsync() {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();

            await _internalCopter.mavlink_msg_check_missed_packets_send();
        }
        /// <summary>
        /// The 253 passed with each chunk is a fixed value for every call.
        /// </summary>
        public async Task SendEncapsulatedDataAsync(ushort seqnr, byte[] data) {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();
            await _internalCopter.DoEncapsulatedDataDataAsync(seqnr, 253, data);
        }
        public async Task GetSeatsInfoAsync() {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();
            await _internalCopter.mavlink_msg_command_long_send(MAV_CMD.TELL_COPTER, 7, 0, 0, 0, 0, 0, 0);
        }
        /// <summary>
        /// No Controlled check is made here, unlike GetSeatsInfoAsync, which sends the same command
        /// with fixed arguments.
        /// </summary>
        public Task TellCopterAsync(float p1, TellCopterOperation p2) {
            return _internalCopter.DoCommandAsync(MAV_CMD.TELL_COPTER, p1, (int)p2, 0, 0, 0, 0, 0);
        }
        /// <summary>
        /// Only Capture, StartRecord and StopRecord require Controlled mode; gimbal, camera switch
        /// and the Focus, Exposure and FieldOfView settings are sent in any mode. Only those last
        /// three pass length and data on; unknown commands are silently ignored.
        /// </summary>
        public async Task DoCameraAsync(byte seq, CameraCommand command, byte ack = 1, byte length = 2, byte[] data = null) {


            switch (command) {
                case CameraCommand.Capture:
                    if (AvatarMode != AvatarMode.Controlled)
                        throw new PrireRa.Exceptions.UnoperationableException();
                    await _internalCopter.DoCommandAsync(MAV_CMD.CTRL_CAMERA_SHOOTING, 1, ack);
                    break;
                case CameraCommand.StartRecord:
                    if (AvatarMode != AvatarMode.Controlled)
                        throw new PrireRa.Exceptions.UnoperationableException();
                    // Start flag 1 begins recording; StopRecord sends 0 with the same seq and ack.
                    await _internalCopter.mavlink_msg_ctrl_camera_recording_time_send(seq, 1, ack);
                    break;
                case CameraCommand.StopRecord:
                    if (AvatarMode != AvatarMode.Controlled)
                        throw new PrireRa.Exceptions.UnoperationableException();
                    await _internalCopter.mavlink_msg_ctrl_camera_recording_time_send(seq, 0, ack);
                    break;
                case CameraCommand.Up:
                    await _internalCopter.DoCameraTransAsync(command, seq);
                    break;
                case CameraCommand.Down:
                    await _internalCopter.DoCameraTransAsync(command, seq);

                    break;
                case CameraCommand.Right:
                    await _internalCopter.DoCameraTransAsync(command, seq);

                    break;
                case CameraCommand.Left:
                    await _internalCopter.DoCameraTransAsync(command, seq);

                    break;
                case CameraCommand.CameraFront:
                    await _internalCopter.DoCameraTransAsync(command, seq);

                    break;
                case CameraCommand.CameraDown:
                    await _internalCopter.DoCameraTransAsync(command, seq);
                    break;
                case CameraCommand.SwitchCamera:
                    await _internalCopter.DoCameraTransAsync(command, seq);
                    break;
                case CameraCommand.Focus:
                    await _internalCopter.DoCameraTransAsync(command, seq, length, data);
                    break;
                case CameraCommand.Exposure:
                    await _internalCopter.DoCameraTransAsync(command, seq, length, data);
                    break;
                case CameraCommand.FieldOfView:
                    await _internalCopter.DoCameraTransAsync(command, seq, length, data);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Test type is fixed at 1 in the second slot; throttle and timeout are passed through
        /// without range checks.
        /// </summary>
        public async Task DoMotoTestAsync(int motorNum, int throttle, int timeout) {
            await _internalCopter.DoCommandAsync(MAV_CMD.DO_MOTOR_TEST, motorNum, 1, throttle, timeout, 0, 0, 0);
        }

        /// <summary>
        /// Offsets go in slots 5 to 7; slots 2 to 4 stay 0.
        /// </summary>
        public async Task SetSensorOffsetAsync(int sensorIndex, float x, float y, float z) {
            await _internalCopter.DoCommandAsync(MAV_CMD.PREFLIGHT_SET_SENSOR_OFFSETS, sensorIndex, 0, 0, 0, x, y, z);
        }
        /// <summary>
        /// Slot 6 set to 1 selects horizontal calibration; the six-sided form sets it to 2 and adds
        /// step as an extra argument.
        /// </summary>
        public async Task DoHorizontalCalibrationAsync() {
            await _internalCopter.DoCommandAsync(MAV_CMD.PREFLIGHT_CALIBRATION, 0, 0, 0, 0, 0, 1, 0);
        }
        public async Task DoSixSidedCalibrationAsync(int step) {
            await _internalCopter.DoCommandAsync(MAV_CMD.PREFLIGHT_CALIBRATION, 0, 0, 0, 0, 0, 2, 0, step);
        }

        /// <summary>
        /// Sends trim, max and min as channels 1 to 3 in that order; channels 4 to 16 stay null.
        /// </summary>
        public async override Task SetChannelsAsync() {

            await SetChannelsAsyncInner(ChannelTrimValue,//ch1
                ChannelMaxValue,//ch2
                ChannelMinValue);//ch3
        }
        /// <summary>
        /// Any channel left null is passed on as null, so a caller can override only the channels
        /// it names.
        /// </summary>
        public async override Task SetChannelsAsyncInner(ushort? ch1 = null,
                                    ushort? ch2 = null,
                                    ushort? ch3 = null,
                                    ushort? ch4 = null,
                                    ushort? ch5 = null,
                                    ushort? ch6 = null,
                                    ushort? ch7 = null,
                                    ushort? ch8 = null,
                                    ushort? ch9 = null,
                                    ushort? ch10 = null,
                                    ushort? ch11 = null,
                                    ushort? ch12 = null,
                                    ushort? ch13 = null,
                                    ushort? ch14 = null,
                                    ushort? ch15 = null,
                                    ushort? ch16 = null) {

            await _internalCopter.mavlink_msg_rc_channels_override_send(
                ch1,
                ch2,
                ch3,
                ch4,
                ch5,
                ch6,
                ch7,
                ch8,
                ch9,
                ch10,
                ch11,
                ch12,
                ch13,
                ch14,
                ch15,
                ch16);
        }

        /// <summary>
        /// Set the specified GCS parameter
        /// </summary>
        public async Task SetParamAsync(string paramName, float paramValue, int millisecondsTimeout = -1)
        {
            if (AvatarMode != AvatarMode.Controlled)
            {
                throw new PrireRa.Exceptions.UnoperationableException();
            }

            await _internalCopter.setWKParamAsync(paramName, paramValue, millisecondsTimeout);

        }

        /// <summary>
        /// Start a rc-pairing process
        /// </summary>
        public async Task StartPairingAsync() {
            // Start sends 0 in the first slot, and StopPairingAsync sends 1 with the same command.
            // Only start requires Controlled mode, so pairing can be stopped from any mode.
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();

            await this._internalCopter.DoCommandAsync(MAV_CMD.START_RX_PAIR, 0f, 0, 0, 0, 0, 0, 0);
        }
        /// <summary>
        ///  Stop a rc-pairing process
        /// </summary>
        public async Task StopPairingAsync() {
            await this._internalCopter.DoCommandAsync(MAV_CMD.START_RX_PAIR, 1, 0, 0, 0, 0, 0, 0);
        }


        /// <summary>
        /// 起飞
        /// </summary>
        public async Task<bool> TakeOffAsync(float alt = 10.0f) {
            await _internalCopter.DoCommandAsync(MAV_CMD.TAKEOFF, 0, 0, alt);

            return true;
        }

        public override async Task CircleAsync(double lat, double lng, uint radius, short rate) {
            await _internalCopter.DoCommandAsync(MAV_CMD.CIRCLE, lat, lng, radius, rate);
        }

        /// <summary>
        /// Sends 0x00 to interrupt the low-battery return; RecoverLowPowerReturn sends 0x01 to
        /// resume it.
        /// </summary>
        public async Task InterruptLowPowerReturn() {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();

            await _internalCopter.mavlink_msg_battery_low_warning_send(0x00);
        }

        public async Task RecoverLowPowerReturn() {
            if (AvatarMode != AvatarMode.Controlled)
                throw new PrireRa.Exceptions.UnoperationableException();
            await _internalCopter.mavlink_msg_battery_low_warning_send(0x01);
        }

    }
}
