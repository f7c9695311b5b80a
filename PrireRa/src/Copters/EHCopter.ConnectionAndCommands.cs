/*
 * Wraps an inner PrireraCopter held in _internalCopter, and most members here pass their work
 * straight to it: connection, parameters, arming, calibration, manual channels, pairing, takeoff,
 * circling and low-battery return. File and OTA transfers go through _fileSender instead. The
 * constructor builds the inner copter, the wait signals and the CAN request manager. It then
 * registers event handlers, configures the mission reader, mission writer and file sender, and
 * builds the main loop last. ConnectAsync chooses the STX byte, connects, starts work and launches
 * a connection monitor. DisconnectAsync undoes that, resets the BMS state and cancels the
 * main-loop token.
 */
using PrireRa.Utility.Managers;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Communication;
using PrireRa.Geography;
using PrireRa.Models;
using System;

using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PrireRa.FileTransfer;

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

        /// <summary>
        /// _fileSender is set up by ConfigureFileSender in the constructor and released by
        /// ReleaseFileSender in Dispose. This wrapper adds no timeout or result handling of its
        /// own.
        /// </summary>
        public Task<FileTransferResult> SendFileAsync(FileType fileType, string filename, int millisecondsTimeout, IProgress<ProgressReport> progress) {
            return _fileSender.SendFileAsync(fileType, filename, millisecondsTimeout, progress);
        }
        public Task<FileTransferResult> SendOTAFileAsync(string filename, ushort boardNum, string SNCode, int[] fileSizes, int millisecondsTimeout, IProgress<ProgressReport> progress) {
            return _fileSender.SendOTAFileAsync(filename, boardNum, SNCode, fileSizes, millisecondsTimeout, progress);
        }

        /// <summary>
        /// Regular and OTA transfers share the one _fileSender, so this cancels whichever transfer
        /// that sender is running.
        /// </summary>
        public void CancelFileSending() {
            _fileSender.Cancel();
        }

        #region 实现 ICopterConfig
        /// <summary>
        /// Reads and writes go to the inner copter. With no inner copter the getter returns 1500,
        /// and the setter drops the value without raising PropertyChanged.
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
        /// Same pattern as ChannelTrimValue. The fallback read value is 1900, and a write with no
        /// inner copter is lost.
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
        /// Same pattern again. The fallback read value is 1100.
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
            // Unlike the channel properties, there is no null check here. Dispose also reaches the
            // connection through this property.
            get => _internalCopter.Connection;
            set => _internalCopter.Connection = value;
        }
        #endregion

        /// <summary>
        /// 累积飞行2d距离 (单位米)
        /// </summary>
        public double FlightDistance2D {
            get { return _FlightDistance2D; }
            // The setter is protected, so only this class or a derived class updates the distance.
            // The change goes through the base Set helper under the property name.
            protected set { Set(nameof(FlightDistance2D), ref this._FlightDistance2D, value); }
        }

        /// <summary>
        /// 编号
        /// </summary>
        public string Id {
            // The Id is stored on the inner copter, not in a field of this class.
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
        /// These events forward their subscriptions straight to the backing delegates _gotLogData and
        /// _cameraTransReplied.
        /// </summary>
        public event EventHandler GotLogData {
            // The event has no storage of its own. Handlers are added to and removed from
            // _gotLogData directly, and whichever code invokes that delegate raises them.
            add { _gotLogData += value; }
            remove { _gotLogData -= value; }
        }

        public event EventHandler<CameraTransReplyEventArgs> CameraTransReplied {
            add { _cameraTransReplied += value; }
            remove { _cameraTransReplied -= value; }
        }


        /// <summary>
        /// The inner copter is created first so it exists before the handlers, mission helpers and
        /// file sender are configured. The signals all start unset (false), so waits on them block
        /// until they are set.
        /// </summary>
        public EHCopter(IConnection connection, bool autoSendHeartbeat = true, bool autoRequestData = true) {
            _internalCopter = new PrireraCopter(connection, autoSendHeartbeat, autoRequestData);
            this._gotBoolLoaderSignal = new ManualResetEventSlimEx(false);
            this._signalCcu = new ManualResetEventSlim(false);
            this._signalCmmLatency = new ManualResetEventSlimEx(false);
            this._signalForGetFcuId = new ManualResetEventSlim(false);
            this._signalForGetCopterId = new ManualResetEventSlim(false);
            this._signalGetHomePosition = new ManualResetEventSlimEx(false);
            this._signalSetHomePosition = new ManualResetEventSlimEx(false);
            this._signalGetRallyPoint = new ManualResetEventSlimEx(false);
            // SendCANDataAsync borrows and returns contexts here, and each context Id is sent as the
            // CAN packet id.
            this._canReqNRlyMgr = new RequestNReplyManager();

            // This must run before the main loop is built, so inner-copter events are already
            // routed when MainLoop starts from this instance.
            RegisterInternalCopterEventHandlers();

            ConfigureMissionReader();
            ConfigureMissionWriter();
            ConfigureFileSender();

            _mainLoop = new MainLoop(this);

        }
        /// <summary>
        /// Teardown order: base cleanup, then unhooking the inner-copter events, closing the
        /// connection, and releasing the file sender last.
        /// </summary>
        public override void Dispose() {
            base.Dispose();


            UnregisterInternalCopterEventHandlers();

            Connection.Close();

            // Only a UdpConnection is also disposed here. Other connection types are closed but
            // not disposed by this method.
            if (Connection is UdpConnection UDPConnection)
            {
                UDPConnection.Dispose();
            }

            ReleaseFileSender();
        }



        /// <summary>
        /// source must not be null, because its AvatarMode is read to derive DesiredState.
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
        public virtual async Task ConnectAsync(AdaptationType type = AdaptationType.Standard) {
            // If the copter is already connected, the whole call does nothing: type is ignored,
            // and no new token or monitor is created.
            if (!IsConnected)
            {
                // An AdaptationType value other than these two cases leaves MAVLINK_STX at its
                // current value.
                switch (type)
                {
                    case AdaptationType.Standard:
                        _internalCopter.MAVLINK_STX = 25;
                        break;
                    case AdaptationType.Mavlink2:
                        _internalCopter.MAVLINK_STX = 254;
                        break;
                }
                // Each connect gets a fresh token source. DisconnectAsync cancels it to stop the
                // main loop.
                _ctsMainLoop = new CancellationTokenSource();
                await _internalCopter.ConnectAsync(_ctsMainLoop.Token).ConfigureAwait(false);

                // IsConnected mirrors the inner copter's state. Checking, StartWorking and the
                // monitor below run even when that state is false.
                IsConnected = _internalCopter.IsConnected;

                #region 监测交互状态

                IsCheckingConnection = true;

                StartWorking();

                // The monitor runs on the thread pool and is not awaited, so ConnectAsync returns
                // as soon as the monitor is scheduled.
                _ = Task.Run(new Func<Task>(MonitorConnectionAsync));

                #endregion
            }
        }

        /// <summary>
        /// Connects with the Standard adaptation; a failed connection throws to the caller.
        /// </summary>
        public virtual async Task ConnectAsync() {
            // A failure from the overload propagates to the caller unchanged.
            await ConnectAsync(AdaptationType.Standard);
        }

        /// <summary>
        /// 与飞行器断开
        /// </summary>
        public virtual async Task DisconnectAsync() {
            // Order: disconnect the inner copter, then clear the flags, stop work, reset the BMS
            // to Gen1 and clear its errors, and cancel the main-loop token last. The ?. covers the
            // case where ConnectAsync never created a token source.
            await _internalCopter.DisconnectAsync();

            IsConnected = _internalCopter.IsConnected;
            IsCheckingConnection = false;
            IsGuidedInVTOL = false;

            StopWorking();

            IsNewFCS = false;
            BMS.BMSVersion = BMSVersionType.Gen1;
            BMS.HasBmsError = false;
            BMS.ErrorsInfo.Reset();

            //彻底关闭主循环-----------------
            _ctsMainLoop?.Cancel();
        }



        /// <summary>
        /// Records the target and the keep flags, then sends the follow message.
        /// </summary>
        public override async Task FollowAsync(IVisibleStatus target, bool keepYawDiff = false, bool keepFacingTarget = true, bool keepAltDiff = true) {
            // Following yourself, or following while emergency hover is active, returns without
            // touching any follow state or DesiredState.
            if (target == this || IsEmergencyHoverActive)
            {
                return;
            }

            _followTarget = target;//记录目标
            // target must also implement ILocation, or this cast throws. The altitude at the
            // moment of the call is kept as the baseline for the altitude-keeping options.
            _followTargetOriginalAlt = ((ILocation)target).Altitude;
            _followKeepYawDiff = keepYawDiff;
            _followKeepFacingTarget = keepFacingTarget;
            _followKeepAltDiff = keepAltDiff;

            // DesiredState switches to Following before the message is sent, so it is already set
            // even if the send fails.
            DesiredState = CopterState.Following;

            await SendFollowMessageAsync().ConfigureAwait(false);
        }


        //无人机，请上报所有数据
        public async Task GetCopterDataAsync() {
            await _internalCopter.GetCopterDataAsync();
        }

        /// <summary>
        /// Asks each of the streams that GetCopterDataAsync requests to stop (rate 0).
        /// </summary>
        public async Task StopAllCopterDataAsync() {
            await _internalCopter.StopAllCopterDataAsync();
        }
        public async Task RequestSpecialDataAsync(byte datastreamid, byte rate) {
            await _internalCopter.RequestSpecialDataAsync(datastreamid, rate);
        }

        /// <summary>
        /// Get the specified ground control station parameter
        /// </summary>
        /// <returns>The parameter value</returns>

        public virtual async Task<float> GetParamAsync(string paramName, int millisecondsTimeout = -1) {
            // The timeout default of -1 is passed to the inner copter unchanged.
            return await _internalCopter.GetParamAsync(paramName, millisecondsTimeout).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlocks the copter motor
        /// </summary>
        public async Task UnlockAsync() {
            // Only a locked copter is unlocked, each ApType taking its own routine. An already
            // unlocked copter, or any ApType other than these three, sends nothing.
            if (!IsUnlocked
                && ApType == ApType.FixedWing)
            {
                await UnlockAsFixwingAsync();
            }
            else if (!IsUnlocked
                     && ApType == ApType.Helicopter)
            {
                await UnlockAsHelicopterAsync();
            }
            else if (!IsUnlocked
                     && ApType == ApType.Polymax)//四轴
            {
                await UnlockAsQuadCopterAsync();
            }
        }

        /// <summary>
        /// Locks the copter motor
        /// </summary>
        public async Task LockAsync() {
            // In MAVLink, param1 of 0 on COMPONENT_ARM_DISARM means disarm. The command is sent
            // whatever IsUnlocked currently says.
            await _internalCopter.DoCommandAsync(MAV_CMD.COMPONENT_ARM_DISARM, 0, 0, 0, 0, 0, 0, 0);
        }

        public async Task SendFileInfoAsync(float filetype, float operatecode, float packetnumber, float filesizelow, float filesizehigh, float crcLow, float crcHigh) {
            // With no inner copter the task completes without sending anything. The socket,
            // encapsulated-data and seats methods below follow the same rule.
            if (_internalCopter != null)
            {
                await _internalCopter.SendFileInfoAsync(filetype, operatecode, packetnumber, filesizelow, filesizehigh, crcLow, crcHigh).ConfigureAwait(false);
            }
        }


        public async Task SendFileTransModeAsync(float filetransmode) {
            if (_internalCopter != null)
            {
                await _internalCopter.SendFileTransModeAsync(filetransmode).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// OTA Functions
        /// </summary>
        public async Task SendSocketInfoAsync(ushort min_packet_num, ushort max_packet_num, ushort last_max_seq, byte packet_count, byte check_result) {
            if (_internalCopter != null)
            {
                await _internalCopter.SendSocketInfo(min_packet_num, max_packet_num, last_max_seq, packet_count, check_result).ConfigureAwait(false);
            }
        }

        public async Task CheckSocketInfoAsync() {
            if (_internalCopter != null)
            {
                await _internalCopter.CheckSocketInfo().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Sends the data as one ENCAPSULATED_DATA message with the given seqnr.
        /// </summary>
        public async Task SendEncapsulatedDataAsync(ushort seqnr, byte[] data) {
            if (_internalCopter != null)
            {
                await _internalCopter.SendEncapsulatedData(seqnr, data).ConfigureAwait(false);
            }
        }
        public async Task GetSeatsInfoAsync() {
            if (_internalCopter != null)
            {
                await _internalCopter.GetSeatsInfoAsync().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Sends TELL_COPTER with p1 and the operation; GetSeatsInfoAsync sends the same command
        /// with fixed arguments.
        /// </summary>
        public Task TellCopterAsync(float p1, TellCopterOperation p2) {
            // The enum is cast to int and sent as param2. There is no null check on the inner
            // copter here.
            return _internalCopter.DoCommandAsync(MAV_CMD.TELL_COPTER, p1, (int)p2, 0, 0, 0, 0, 0);
        }
        /// <summary>
        /// T1000 and T1000B pass the command to the internal copter; CopterP sends it as the new
        /// camera command; other copter types send nothing.
        /// </summary>
        public async Task DoCameraAsync(byte seq, CameraCommand command, byte ack = 1, byte length = 2, byte[] data = null) {
            if (_internalCopter == null) return;
            // T1000 and T1000B take identical paths. For CopterP, ack, length and data are not
            // forwarded: only seq and the converted command go out, with 0 as the last argument.
            if (CopterType == PrireRaCopterType.CopterT1000)
            {
                await _internalCopter.DoCameraAsync(seq, command, ack, length, data);
            }
            else if (CopterType == PrireRaCopterType.CopterT1000B)
            {
                await _internalCopter.DoCameraAsync(seq, command, ack, length, data);
            }
            else if (CopterType == PrireRaCopterType.CopterP)
            {
                //新风行者P相机命令
                await DoNewCameraCommandAsync(seq, ConvertOldCameraCommandToNewCommand(command), 0);
            }
        }
        public async Task DoMotoTestAsync(int motorNum, int throttle, int timeout) {
            // The motor number goes in slot 1, slot 2 is fixed at 1, throttle goes in slot 3 and
            // timeout in slot 4; the remaining slots are 0.
            await _internalCopter.DoCommandAsync(MAV_CMD.DO_MOTOR_TEST, motorNum, 1, throttle, timeout, 0, 0, 0);
        }

        public async Task SetSensorOffsetAsync(int sensorIndex, float x, float y, float z) {
            // sensorIndex goes in slot 1 and the x, y, z offsets in slots 5 to 7; the slots
            // between are 0.
            await _internalCopter.DoCommandAsync(MAV_CMD.PREFLIGHT_SET_SENSOR_OFFSETS, sensorIndex, 0, 0, 0, x, y, z);
        }
        /// <summary>
        /// Slot 6 set to 1 selects horizontal calibration; the six-sided form sets it to 2 and sends
        /// step in slot 7.
        /// </summary>
        public async Task DoHorizontalCalibrationAsync() {
            await _internalCopter.DoCommandAsync(MAV_CMD.PREFLIGHT_CALIBRATION, 0, 0, 0, 0, 0, 1, 0);
        }
        public async Task DoSixSidedCalibrationAsync(int step) {
            // step is sent as-is in slot 7, with no range check here.
            await _internalCopter.DoCommandAsync(MAV_CMD.PREFLIGHT_CALIBRATION, 0, 0, 0, 0, 0, 2, step);
        }

        public async override Task SetChannelsAsync() {

            // Only channels 1 to 3 get values, taken from the trim, max and min properties;
            // channels 4 to 16 stay null.
            await SetChannelsAsyncInner(ChannelTrimValue,//ch1
                ChannelMaxValue,//ch2
                ChannelMinValue);//ch3
        }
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

            // Nullable channels are forwarded unchanged. This method adds no validation or
            // clamping.
            await _internalCopter.DoManualControlAsync(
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
        /// Sends the mobile-control channels 1 to 8 and the yaw; the other channels have no slot
        /// in that message.
        /// </summary>
        protected override async Task SetMobileControlAsyncInner(ushort? ch1, ushort? ch2, ushort? ch3, ushort? ch4, ushort? ch5, ushort? ch6, ushort? ch7, ushort? ch8, ushort? ch9, ushort? ch10, ushort? ch11, ushort? ch12, ushort? ch13, ushort? ch14, ushort? ch15, ushort? ch16, ushort? ch17, ushort? ch18, ushort? ch19, ushort? ch20, ushort? ch21, ushort? ch22, ushort? ch23, ushort? ch24, ushort? ch25, ushort? ch26, ushort? ch27, ushort? ch28, float? yaw)
        {
            await _internalCopter.DoManualYawAltCtrlAsync(ch1, ch2, ch3, ch4, ch5, ch6, ch7, ch8, yaw);
        }

        /// <summary>
        /// Set the specified GCS parameter
        /// </summary>
        public async Task SetParamAsync(string paramName, float paramValue, int millisecondsTimeout = -1)
        {
            // This calls SetParamTwiceAsync, not a single set, and returns no confirmation value
            // to the caller.
            await this._internalCopter.SetParamTwiceAsync(paramName, paramValue, millisecondsTimeout);
        }

        /// <summary>
        /// Start a rc-pairing process
        /// </summary>
        public async Task StartPairingAsync() {
            // The IsPairing guard makes repeated start calls send only one packet. The flag is set
            // before sending, so if the send throws, later starts are ignored until
            // StopPairingAsync clears it.
            if (!this.IsPairing)
            {
                this.IsPairing = true;
                var pkt = new mavlink_set_pair_t() { pair = 1 };

                // Start and stop log the same text, which carries the IsConnected value.
                Log(string.Format("Copter[{0}]::PairAsync", this.IsConnected));
                await this._internalCopter.GeneratePacketAsync(mavlink_set_pair_t.MAVLINK_MSG_ID, pkt).ConfigureAwait(false);
            }
        }
        /// <summary>
        ///  Stop a rc-pairing process
        /// </summary>
        public async Task StopPairingAsync() {
            // Mirrors StartPairingAsync: the packet with pair 0 is sent only while IsPairing is
            // true, and the flag is cleared first.
            if (this.IsPairing)
            {
                this.IsPairing = false;
                var pkt = new mavlink_set_pair_t() { pair = 0 };
                Log(string.Format("Copter[{0}]::PairAsync", this.IsConnected));
                await this._internalCopter.GeneratePacketAsync(mavlink_set_pair_t.MAVLINK_MSG_ID, pkt).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// 起飞
        /// </summary>
        public async Task<bool> TakeOffAsync(float alt = 10.0f)
        {
            // New flight-control firmware takes the branch below; otherwise the older takeoff path
            // decides the result.
            if (this.IsNewFCS)
            {
                // alt is kept in a field rather than passed along, since SendTakeOffMessageAsync
                // takes no arguments.
                this._takeOffAlt = alt;
                // 很多情况下，VDF发起的起飞，都是从FLYHOLDING状态下进行的。
                this.DesiredState = CopterState.TakingOff;

                // On these two models takeoff is sent only when channels 1 to 4 all read
                // ChannelTrimValue; otherwise nothing is sent and the method returns false with
                // DesiredState already set to TakingOff.
                if (this.CopterType == PrireRaCopterType.QM4C_PATROL || this.CopterType == PrireRaCopterType.QM4C_MISSION)
                {
                    // 在发布起飞消息之前最好能保证遥控都是在中位位置
                    if (this.Channel1 == ChannelTrimValue && this.Channel2 == ChannelTrimValue && this.Channel3 == ChannelTrimValue && this.Channel4 == ChannelTrimValue)
                    {
                        // After takeoff, channels 1 to 4 are set to trim with 5 to 16 left null.
                        // With a trim of 1500, each of the four channels is sent 1500.
                        await this.SendTakeOffMessageAsync().ConfigureAwait(false);

                        await this.SetChannelsAsync(ChannelTrimValue,
                                ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, null, null, null, null, 
                                null, null, null, null, null, null, null, null).ConfigureAwait(false);

                        return true;
                    }
                }
                else
                { 
                    // Other models send the takeoff message with no stick check.
                    await this.SendTakeOffMessageAsync().ConfigureAwait(false);
                    // 合并发送
                    await this.SetChannelsAsync(ChannelTrimValue,
                                ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, null, null, null, null,
                                null, null, null, null, null, null, null, null).ConfigureAwait(false);
                    return true;
                }

                // Reached only on the two QM4C models when any of channels 1 to 4 is off trim.
                // Nothing has been sent, but DesiredState is already TakingOff.
                return false;
            }
            else
            {
                var result = await this.TakeOffAsyncOld(alt).ConfigureAwait(false);
                return result;
            }
        }

        public override async Task CircleAsync(double lat, double lng, uint radius, short rate)
        {
            if (this._internalCopter != null)
            {
                // Coordinates are scaled by 1e7 and truncated to int; for example, lat 31.2345678
                // becomes 312345678. The radius and rate are copied unchanged.
                var pkt = new mavlink_circle_cmd_t()
                {
                    center_lat = (int)(lat * 1e7),
                    center_lng = (int)(lng * 1e7),
                    radius = radius,
                    rate = rate
                };
                await this._internalCopter.GeneratePacketAsync(mavlink_circle_cmd_t.MAVLINK_MSG_ID, pkt);
            }
        }

        /// <summary>
        /// Interrupts the low-battery return (TELL_COPTER, param3 1); RecoverLowPowerReturn resumes
        /// it (param3 0).
        /// </summary>
        public async Task InterruptLowPowerReturn() {
            // True selects the interrupt variant; RecoverLowPowerReturn passes false for the same
            // call.
            await this._internalCopter.DoInterruptOrRecoverLowPowerReturn(true).ConfigureAwait(false);
        }

        public async Task RecoverLowPowerReturn() {
            await this._internalCopter.DoInterruptOrRecoverLowPowerReturn(false).ConfigureAwait(false);
        }

    }
}
