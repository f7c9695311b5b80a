/*
 * Implements CAN control-unit and identity requests, a link-latency loop test, parameter-list
 * download, landing-gear control with retries, power and mode commands, and battery-alarm decoding
 * for the copter. Most requests build a MAVLink COMMAND_LONG (message id 76) or another packet and
 * send it through `_internalCopter.GeneratePacketAsync`. The caller then waits on a signal or
 * polls a field. Receive-side methods here (`InnerSetSignalForGettingCCU`, `RaiseGotCopterId`,
 * `RaiseGotFcuId`) or event handlers fill that field in. `_gettingParamResult`, `_copterIdTemp`
 * and `_fcuIdTemp` are the state shared between the sending and receiving sides, so a request must
 * set up its wait state before its reply can arrive.
 */
using PrireRa.FileTransfer;
using PrireRa.Geography;
using PrireRa.Models;
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace PrireRa.Copters
{
#pragma warning disable CS0618 // 类型或成员已过时
    public partial class EHCopter : CopterImplSharedPart, ICopter
    {
        #region private methods

        /// <summary>
        /// Parses an 8-byte-or-longer device record: byte 1 is the state, bytes 2–5 the version
        /// (meaning depends on state), bytes 6–7 a two-character serial code; `version` stays null
        /// for any other state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LoadDevice BytesToDevice(byte[] bytes, out string version)
        {
            version = null;
            // Shorter or null input returns null with `version` null, so callers must check both.
            if (bytes != null && bytes.Length >= 8)
            {
                // The state byte is cast straight to the enum without range checking, so unknown
                // values still produce a device, just with no version.
                var loadingDevice = new LoadDevice { State = (LoadDeviceState)bytes[1] };

                if (loadingDevice.State == LoadDeviceState.RCVersion)
                {
                    version = bytes[2].ToString();
                }
                else if (loadingDevice.State == LoadDeviceState.Release)
                {
                    // Release versions read major, minor and a 16-bit build from bytes 4–5 in
                    // machine byte order. For example, bytes 2..5 = 1, 2, 0x0A, 0x00 on a
                    // little-endian machine give "1.2.10".
                    version = string.Format("{0}.{1}.{2}", bytes[2], bytes[3], BitConverter.ToUInt16(bytes, 4));
                }

                var snCode = Encoding.Default.GetString(bytes, 6, 2);

                // Both characters must fall in the '0'..'Z' code range (digits, uppercase letters
                // and a few punctuation marks between them), so "A3" is kept while "a3" or a pair
                // of NULs becomes "00".
                if (snCode[0] >= '0' && snCode[0] <= 'Z' && snCode[1] >= '0' && snCode[1] <= 'Z')
                {
                    loadingDevice.SNCode = snCode;
                }
                else
                {
                    loadingDevice.SNCode = "00";
                }

                return loadingDevice;
            }

            return null;
        }

        /// <summary>
        /// Passes the payload of a ball-camera reply to the CAN request/reply manager under
        /// `replyId`, with false as the third argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TrySetAsReply(byte replyId, mavlink_ballcam_rpy_t dataReply)
        {
            _canReqNRlyMgr.TrySetReply(replyId, dataReply.data, false);
        }

        #endregion

        #region ICopter implementation

        /// <summary>
        /// Requests one CCU's configuration bitmask and waits for `InnerSetSignalForGettingCCU` to
        /// fill the returned result, for at most `timeoutMillSec` or until `cts` or the result's
        /// own token cancels.
        /// </summary>
        public async Task<CCUGettingParamResult> GetCCUAsync(Param2ForCCUNumber ccuNumber, CancellationTokenSource cts,
            int timeoutMillSec = 5000)
        {
            try
            {
                var result = new CCUGettingParamResult();
                // The pending result is published before the request is sent so that a fast reply
                // already finds a target.
                _gettingParamResult = result;
                await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU_RD_PARAM,
                    param1 = (int)ccuNumber,
                    param2 = 0,
                    param3 = 0,
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
                // The linked source combines the caller's token with the result's `CcuCreator`
                // token, so either can cancel it; the timer below cancels it too.
                CancellationTokenSource tokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(cts.Token, result.CcuCreator.Token);
                // `ContinueWith` with no options runs whether the delay completes or is cancelled
                // through `cts`. In both cases it sets the signal, so a caller cancellation also
                // ends the wait below early.
                _ = Task.Delay(timeoutMillSec, cts.Token).ContinueWith((t) =>
                {
                    tokenSource.Cancel();
                    result.CcuGetSignal.Set();
                });
                // The wait has its own timeout as a second bound, and the result object is
                // returned in every case; callers read its `Result` and CCU fields to tell a reply
                // from a timeout.
                await Task.Run(() =>
                {
                    WaitHandle.WaitAny(new[] { result.CcuGetSignal.WaitHandle }, timeoutMillSec);
                }, CancellationToken.None);
                return result;
            }
            finally
            {
                // Clearing the field after the wait makes replies that arrive late find nothing
                // and be ignored by `InnerSetSignalForGettingCCU`.
                _gettingParamResult = null;
            }
        }

        /// <summary>
        /// Sends a raw CAN frame addressed by `canId`. Only an 8-byte payload is sent; any other
        /// length, null data or a missing internal copter does nothing.
        /// </summary>
        public async Task DoCCUDataAsync(uint canId, byte[] data)
        {
            if (data != null && data.Length == 8 && _internalCopter != null)
            {
                mavlink_ccu_msg_t lparam = new mavlink_ccu_msg_t();
                lparam.data = data;
                lparam.len = (byte)data.Length;
                lparam.can_id = canId;

                await _internalCopter.GeneratePacketAsync(mavlink_ccu_msg_t.MAVLINK_MSG_ID, lparam);
            }
        }

        /// <summary>
        /// Receive-side half of `GetCCUAsync`: decodes a CCU parameter reply into the pending
        /// result and releases the waiter. It has no effect when no request is pending.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InnerSetSignalForGettingCCU(ref mavlink_command_long_t packet)
        {
            if (_gettingParamResult != null)
            {
                _gettingParamResult.Result = CCUResultType.Succeeded;
                // `param1` carries back the CCU number that was requested. It is a float on the
                // wire and is cast to int before the enum.
                var p2 = (Param2ForCCUNumber)(int)packet.param1;
                // `param2` holds the bitmask as a float value, so it is converted numerically, not
                // reinterpreted. For example, 5.0f gives 5, which sets bits 0 and 2; for CCU1 that
                // enables Fan1 and Fan3.
                var bittingValue = TransferToUint(packet.param2);
                // A CCU number matching neither case leaves both parameter objects unset but still
                // reports success and sets the signal.
                switch (p2)
                {
                    case Param2ForCCUNumber.CCU1:
                        var param1ForCCU1 = new CCU1ConfigParam
                        {
                            IsEnabledFan1 = (bittingValue & (0x01 << 0)) != 0,
                            IsEnabledFan2 = (bittingValue & (0x01 << 1)) != 0,
                            IsEnabledFan3 = (bittingValue & (0x01 << 2)) != 0,
                            IsEnabledFan4 = (bittingValue & (0x01 << 3)) != 0,
                            IsEnabledMoto1Aperture = (bittingValue & (0x01 << 4)) != 0,
                            IsEnabledMoto2Aperture = (bittingValue & (0x01 << 5)) != 0,
                            IsEnabledMoto3Aperture = (bittingValue & (0x01 << 6)) != 0,
                            IsEnabledMoto4Aperture = (bittingValue & (0x01 << 7)) != 0,
                            IsEnabledTwoColorsLightForWhite = (bittingValue & (0x01 << 8)) != 0,
                            IsEnabledTwoColorsLightForBlue = (bittingValue & (0x01 << 9)) != 0,
                            IsEnabledMaintainLight1 = (bittingValue & (0x01 << 10)) != 0,
                            IsEnabledMaintainLight2 = (bittingValue & (0x01 << 10)) != 0,
                            IsEnabledDoor1Lihgt = (bittingValue & (0x01 << 11)) != 0,
                            IsEnabledDoor2Light = (bittingValue & (0x01 << 12)) != 0,
                            IsEnabledElectromagnet1 = (bittingValue & (0x01 << 13)) != 0,
                            IsEnabledElectromagnet2 = (bittingValue & (0x01 << 14)) != 0,
                            IsEnabledElectromagnet3 = (bittingValue & (0x01 << 15)) != 0,
                            IsEnabledElectromagnet4 = (bittingValue & (0x01 << 16)) != 0,
                            IsEnabledLightGuideTube1 = (bittingValue & (0x01 << 17)) != 0,
                            IsEnabledLightGuideTube2 = (bittingValue & (0x01 << 18)) != 0,
                        };
                        _gettingParamResult.CCU1Param = param1ForCCU1;
                        break;
                    case Param2ForCCUNumber.CCU2:
                        var param1ForCCU2 = new CCU2ConfigParam
                        {
                            IsEnabledRelay1 = (bittingValue & (0x01 << 0)) != 0,
                            IsEnabledRelay2 = (bittingValue & (0x01 << 1)) != 0,
                            IsEnabledRelay3 = (bittingValue & (0x01 << 2)) != 0,
                            IsEnabledHeadLight1 = (bittingValue & (0x01 << 3)) != 0,
                            IsEnabledHeadLight2 = (bittingValue & (0x01 << 4)) != 0,
                            IsEnabledFlashingLightOnTop = (bittingValue & (0x01 << 5)) != 0,
                            IsEnabledFlashingLight1 = (bittingValue & (0x01 << 6)) != 0,
                            IsEnabledFlashingLight2 = (bittingValue & (0x01 << 7)) != 0,
                            IsEnabledArmRedLight1 = (bittingValue & (0x01 << 8)) != 0,
                            IsEnabledArmRedLight2 = (bittingValue & (0x01 << 9)) != 0,
                            IsEnabledArmGreenLight1 = (bittingValue & (0x01 << 10)) != 0,
                            IsEnabledArmGreenLight2 = (bittingValue & (0x01 << 11)) != 0,
                        };
                        _gettingParamResult.CCU2Param = param1ForCCU2;
                        break;
                }
                _gettingParamResult.Result = CCUResultType.Succeeded;
                // Setting the signal last ensures the waiter in `GetCCUAsync` sees the decoded
                // parameters once it wakes.
                _gettingParamResult.CcuGetSignal.Set();
            }
        }

        /// <summary>
        /// Numeric conversion from uint to float, not a bit copy. For example, 5u becomes 5.0f;
        /// values above 2^24 may be rounded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float TransferToFloat(uint value)
        {
            return value;
        }

        /// <summary>
        /// Numeric conversion that drops any fraction, e.g. 7.9f becomes 7; it is the reverse of
        /// `TransferToFloat` for whole values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint TransferToUint(float value)
        {
            return (uint)value;
        }

        /// <summary>
        /// Maps a wait on a signal and a cancellation token to a result; no other method in this
        /// file calls it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CCUResultType WaitForSetSignal(ManualResetEventSlim ccuSignal, CancellationTokenSource cts, int timeoutMillSec)
        {
            // `WaitAny` returns the lowest signalled index, so if both are set, success wins over
            // cancellation; `WaitHandle.WaitTimeout` falls to the final branch.
            int waitIndex = WaitHandle.WaitAny(new[] { ccuSignal.WaitHandle, cts.Token.WaitHandle }, timeoutMillSec);
            CCUResultType result;
            if (waitIndex == 0)
            {
                result = CCUResultType.Succeeded;
            }
            else if (waitIndex == 1)
            {
                result = CCUResultType.Cancelled;
            }
            else
            {
                result = CCUResultType.Timeout;
            }
            return result;
        }


        /// <summary>
        /// Sends a loop-test packet and waits for its echo. It returns (true, round-trip ms, ms
        /// since the echoed `fcu_time`) on a matching reply, or (false, 0, 0) on timeout,
        /// cancellation, mismatch or a missing internal copter.
        /// </summary>
        public async Task<Tuple<bool, int, int>> TestCommLatencyAsync(CancellationToken token, int millSec = 3000)
        {
            if (_internalCopter != null)
            {
                // Clearing the context and resetting the signal before sending keeps an earlier
                // echo from being mistaken for this one.
                this._signalCmmLatency.UserContext = null;

                this._signalCmmLatency.Reset();

                // Both timestamps are measured from the Unix epoch in local time, so the
                // differences below are plain elapsed ticks.
                DateTime ticksTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));

                DateTime dt = System.DateTime.Now;
                long ticksSend = dt.Ticks - ticksTime.Ticks;

                mavlink_prirera_gcs_loop_test_t lparam = new mavlink_prirera_gcs_loop_test_t();
                // Ticks are 100 ns, so dividing by 10 puts `gcs_time` in microseconds.
                lparam.gcs_time = (ulong)(ticksSend) / 10;
                // The random id in 1000–1999 is how the reply is matched to this request in the
                // check below.
                lparam.gcs_id = (ushort)new Random().Next(1000, 2000);

                await _internalCopter.GeneratePacketAsync(mavlink_prirera_gcs_loop_test_t.MAVLINK_MSG_ID, lparam);


                bool bRet = false;

                try
                {
                    // The blocking wait runs on the thread pool so the caller is not blocked; a
                    // cancelled `token` surfaces as `OperationCanceledException`.
                    bRet = await Task.Run(() =>
                    {
                        return _signalCmmLatency.Wait(millSec, token);
                    });
                }
                catch (OperationCanceledException)
                {
                    // Cancellation reports failure rather than throwing to the caller.
                    var tuple = new Tuple<bool, int, int>(false, 0, 0);

                    return tuple;
                }

                if (bRet == true)
                {
                    //表示接收到值。则成功。更新UI图。
                    if (_signalCmmLatency.UserContext is mavlink_prirera_gcs_loop_test_t)
                    {
                        var dataRecived = (mavlink_prirera_gcs_loop_test_t)_signalCmmLatency.UserContext;
                        // An echo carrying a different id belongs to another test and is treated
                        // as no reply.
                        if (dataRecived.gcs_id == lparam.gcs_id)
                        {
                            dt = System.DateTime.Now;
                            long _ticksReceive = dt.Ticks - ticksTime.Ticks;

                            // Round trip in milliseconds. For example, a send at tick T and a
                            // receive at T + 1,230,000 ticks give 123 ms.
                            long tickssend = ((long)(_ticksReceive - ticksSend)) / TimeSpan.TicksPerMillisecond;
                            // `fcu_time` is scaled by 10 to ticks, assuming it uses the same
                            // microsecond unit as `gcs_time`, and is subtracted from the receive
                            // time.
                            long ticksReceiveFcu = ((long)_ticksReceive - (long)dataRecived.fcu_time * 10L) / TimeSpan.TicksPerMillisecond;
                            var tuple = new Tuple<bool, int, int>(true, (int)tickssend, (int)ticksReceiveFcu);

                            return tuple;
                        }
                    }
                }
            }

            // Reached when there is no internal copter, the wait timed out, or the context did not
            // match.
            var tuple2 = new Tuple<bool, int, int>(false, 0, 0);

            return tuple2;
        }

        #endregion

        #region Implements of ICopter

        public event EventHandler<string> ReceivedGettingCopterId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free add: it retries until the field is swapped from the exact delegate
                // that was read, so concurrent subscribers are not lost.
                EventHandler<string> current;
                EventHandler<string> updated;
                do
                {
                    current = _receivedGettingCopterId;
                    updated = (EventHandler<string>)Delegate.Combine(current, value);
                } while (Interlocked.CompareExchange(ref _receivedGettingCopterId, updated, current) != current);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                EventHandler<string> current;
                EventHandler<string> updated;
                // Same compare-and-swap loop as `add`, using `Delegate.Remove`.
                do
                {
                    current = _receivedGettingCopterId;
                    updated = (EventHandler<string>)Delegate.Remove(current, value);
                } while (Interlocked.CompareExchange(ref _receivedGettingCopterId, updated, current) != current);
            }
        }

        /// <summary>
        /// Requests the copter id with `CAN_GET_CPUINFO` and `param1` 0 (the FCU id uses 1), then
        /// waits for `RaiseGotCopterId` to store it and set the signal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<string> GetCopterIDAsync(CancellationToken ct, int millisecondsTimeout = 5000)
        {
            //reset the signal to wait
            _signalForGetCopterId.Reset();
            //生成SDK到FCU的octopuspacket包
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.CAN_GET_CPUINFO,
                param1 = 0x00,
                param2 = 0,
                param3 = 0,
                param4 = 0
            });
            try
            {
                //ret id
                return await Task.Run(() =>
                {
                    // `ct` only stops the wait from starting; once running it lasts up to the
                    // timeout. The result of `Wait` is not checked, so the value returned is
                    // whatever `_copterIdTemp` holds at that moment.
                    _signalForGetCopterId.Wait(millisecondsTimeout);
                    return _copterIdTemp;
                }, ct);
            }
            catch
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetCopterIDAsync(string copterId)
        {
            // The id must be at least 24 ASCII bytes, or the ToSingle reads below throw. Only the
            // first 24 bytes are sent, 4 per parameter.
            var bytes = Encoding.ASCII.GetBytes(copterId);
            // Six floats carry the bytes in groups of four, matching the six parameters that
            // `ConstructCopterId` unpacks.
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.CAN_SET_CPUINFO,
                param1 = 0x00,
                param2 = BitConverter.ToSingle(bytes, 0),
                param3 = BitConverter.ToSingle(bytes, 4),
                param4 = BitConverter.ToSingle(bytes, 8),
                param5 = BitConverter.ToSingle(bytes, 12),
                param6 = BitConverter.ToSingle(bytes, 16),
                param7 = BitConverter.ToSingle(bytes, 20)
            });
        }

        /// <summary>
        /// FCU counterpart of `GetCopterIDAsync`: `param1` 1 selects the FCU, and `RaiseGotFcuId`
        /// fills `_fcuIdTemp` and sets the signal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<string> GetFCUIDAsync(System.Threading.CancellationToken ct, int millisecondsTimeout = 5000)
        {
            //reset the signal to wait
            _signalForGetFcuId.Reset();
            //生成SDK到FCU的octopuspacket包
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.CAN_GET_CPUINFO,
                param1 = 0x01,
                param2 = 0,
                param3 = 0,
                param4 = 0
            });
            try
            {
                //ret id
                return await Task.Run(() =>
                {
                    // As in `GetCopterIDAsync`, the wait result is not checked, and `ct` only
                    // prevents the wait from starting.
                    _signalForGetFcuId.Wait(millisecondsTimeout);
                    return _fcuIdTemp;
                }, ct);
            }
            catch
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetFCUIDAsync(string fcuId)
        {
            // Only the first 12 ASCII bytes are sent, in three floats; a shorter id makes
            // `BitConverter.ToSingle` throw.
            var bytes = Encoding.ASCII.GetBytes(fcuId);
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.CAN_SET_CPUINFO,
                param1 = 0x01,
                param2 = BitConverter.ToSingle(bytes, 0),
                param3 = BitConverter.ToSingle(bytes, 4),
                param4 = BitConverter.ToSingle(bytes, 8)
            });
        }

        /// <summary>
        /// Receive-side handler for a copter-id reply: it stores the id before setting the signal
        /// so the waiter reads the new value, then notifies event subscribers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseGotCopterId(ref mavlink_command_long_t commandLong)
        {
            ////construct copter id
            _copterIdTemp = ConstructCopterId(ref commandLong);

            //signal the waiter
            _signalForGetCopterId.Set();

            ///raise event for the listener
            _receivedGettingCopterId?.Invoke(this, _copterIdTemp);
        }


        /// <summary>
        /// Receive-side handler for an FCU-id reply. Unlike the copter id, no event is raised.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseGotFcuId(ref mavlink_command_long_t commandLong)
        {
            ////construct fcu id
            _fcuIdTemp = ConstructFcuId(ref commandLong);

            //then signal the waiter
            _signalForGetFcuId.Set();
        }

        /// <summary>
        /// Reverses `SetCopterIDAsync`: the bytes of `param2`..`param7` (24 in all) are decoded as
        /// ASCII and NULs are removed. For example, "AB12" followed by 20 zero bytes gives "AB12".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConstructCopterId(ref mavlink_command_long_t commandLong)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(commandLong.param2));
            bytes.AddRange(BitConverter.GetBytes(commandLong.param3));
            bytes.AddRange(BitConverter.GetBytes(commandLong.param4));
            bytes.AddRange(BitConverter.GetBytes(commandLong.param5));
            bytes.AddRange(BitConverter.GetBytes(commandLong.param6));
            bytes.AddRange(BitConverter.GetBytes(commandLong.param7));
            return Encoding.ASCII.GetString(bytes.ToArray()).Replace("\0", string.Empty);
        }

        /// <summary>
        /// Same as `ConstructCopterId` but over `param2`..`param4`, the 12 bytes `SetFCUIDAsync`
        /// sends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConstructFcuId(ref mavlink_command_long_t commandLong)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(commandLong.param2));
            bytes.AddRange(BitConverter.GetBytes(commandLong.param3));
            bytes.AddRange(BitConverter.GetBytes(commandLong.param4));
            return Encoding.ASCII.GetString(bytes.ToArray()).Replace("\0", string.Empty);
        }


        /// <summary>
        /// Downloads the full parameter list into `_internalCopter.param`. It reports each
        /// parameter via the callback through `InternalCopter_ReceiveParamEvent`, and returns true
        /// once the count reaches `ParamCount`.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> GetParamListAsync(Action<string, float?> GotOneParamCallBack)
        {
            bool bRet = false;

            // A second call while a download is running returns false at once instead of
            // restarting it.
            if (this._isRequestingParamList == false)
            {
                //正在获取飞行器参数列表
                this._isRequestingParamList = true;

                this.ParamIndex = 0;

                this.ParamCount = 0;

                this._GotOneParamCallBack = GotOneParamCallBack;

                _internalCopter.param.Clear();

                // Subscribed before the first request so no parameter reply is missed; it is
                // removed again after the attempts.
                _internalCopter.ReceiveParamEvent += InternalCopter_ReceiveParamEvent;

                //3.0飞行器在不得到此消息时会重复发此消息
                for (int j = 3; j > 0; j--)
                {
                    // Up to three rounds are made; each re-requests the whole list and then waits
                    // up to 5 s.
                    await _internalCopter.GetParamsListAsync();

                    //waiting for all param back。
                    this._startTimeGettingParamList = System.DateTime.Now;

                    // Polls every 100 ms until the expected count is known and reached, or 5 s
                    // pass.
                    while (DateTime.Now - this._startTimeGettingParamList < TimeSpan.FromSeconds(5)
                        && (this.ParamCount == 0 || (_internalCopter.param.Count < this.ParamCount)))
                    {
                        await Task.Delay(100);
                    }

                    // A complete list ends the retries early; otherwise another full request is
                    // sent.
                    if (this.ParamCount != 0 && (_internalCopter.param.Count >= this.ParamCount)) break;
                }

                _internalCopter.ReceiveParamEvent -= InternalCopter_ReceiveParamEvent;

                //正在获取飞行器参数列表
                this._isRequestingParamList = false;

                // Success is judged against `ParamCount` as last set during the download.
                if (_internalCopter.param.Count >= this.ParamCount)
                {
                    bRet = true;
                }
            }

            return bRet;
        }


        #region avoiding water

        /// <summary>
        /// Drives the landing gear open with a second full pass. Each pass retries
        /// `DoLandGearCommand` every 500 ms, logging each failure, until it succeeds or `cts` is
        /// cancelled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task OpenLandGear(CancellationTokenSource cts = default)
        {
            if (cts == null)
            {
                cts = new CancellationTokenSource();
            }
            // The command runs twice even when the first pass succeeds.
            for (int i = 0; i < 2; i++)
            {
                while (!cts!.IsCancellationRequested)
                {
                    if (await DoLandGearCommand(LandGearCommand.Open, LandGearStatus.Opened, cts))
                    {
                        break;
                    }
                    OnException(CopterBatchOperationType.LandingGear, DoLandGearRetryException.Instance);
                    await Task.Delay(500, CancellationToken.None);
                }
                // A cancelled source is replaced so the second pass still runs; that pass can no
                // longer be cancelled and retries until it succeeds.
                if (cts!.IsCancellationRequested)
                {
                    cts = new CancellationTokenSource();
                }
            }
        }

        /// <summary>
        /// Mirror of `OpenLandGear` using the close command and the `Closed` status.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task CloseLandGear(CancellationTokenSource cts = default)
        {
            if (cts == null)
            {
                cts = new CancellationTokenSource();
            }
            for (int i = 0; i < 2; i++)
            {
                while (!cts!.IsCancellationRequested)
                {
                    if (await DoLandGearCommand(LandGearCommand.Close, LandGearStatus.Closed, cts))
                    {
                        break;
                    }
                    OnException(CopterBatchOperationType.LandingGear, DoLandGearRetryException.Instance);
                    await Task.Delay(500, CancellationToken.None);
                }
                if (cts!.IsCancellationRequested)
                {
                    cts = new CancellationTokenSource();
                }
            }
        }

        /// <summary>
        /// Two-phase landing-gear exchange. It sends the command until the copter reports
        /// `ReceivedAndDoing`, then polls status until `OkStatus` appears. It returns true only
        /// when both phases complete.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected async Task<bool> DoLandGearCommand(LandGearCommand command,
            LandGearStatus OkStatus,
            CancellationTokenSource cts)
        {
            var queue = _internalCopter;

            // A second exchange while one is running returns false, which `OpenLandGear` and
            // `CloseLandGear` log and retry.
            if (queue == null || IsOperatingLandGear)
                return false;

            IsOperatingLandGear = true;

            if (cts == null)
                cts = new CancellationTokenSource();

            var currentLandGearStatus = LandGearStatus.Unknown;
            // Status reports arrive by event and are captured in this local, which both loops
            // below poll.
            EventHandler<PrireraCopter.LandGearEventArgs> handler = (s, e) =>
            {
                currentLandGearStatus = e.Status;
            };

            try
            {
                queue.RecievedLandGearEvent += handler;
                // `tryCount-- >= 0` starting at 6 gives 7 sends, each followed by 500 ms, so up to
                // about 3.5 s.
                int tryCount = 6;
                bool bok = false;
                bool received = false;
                while (tryCount-- >= 0)
                {
                    await queue.ControlLandingGearAsync(command);
                    await Task.Delay(500, cts.Token);
                    if (currentLandGearStatus == LandGearStatus.ReceivedAndDoing)
                    {
                        received = true;
                        break;
                    }
                }

                if (received)
                {
                    // 16 status requests 2 s apart, so the movement is given about 32 s. Resetting
                    // to `Unknown` first means only reports received after the acknowledgement
                    // count.
                    tryCount = 15;
                    currentLandGearStatus = LandGearStatus.Unknown;
                    while (tryCount-- >= 0)
                    {
                        await queue.ControlLandingGearAsync(LandGearCommand.RequestStatus);
                        await Task.Delay(2000, cts.Token);
                        if (currentLandGearStatus == OkStatus)
                        {
                            bok = true;
                            break;
                        }
                    }
                }

                // Reached when acknowledged and finished, or false when either phase ran out of
                // tries.
                return bok;
            }
            catch (TaskCanceledException)
            { }
            finally
            {
                // Always unsubscribes and clears the busy flag, including after cancellation.
                queue.RecievedLandGearEvent -= handler;
                IsOperatingLandGear = false;
            }
            // Reached only when a delay was cancelled through `cts`.
            return false;
        }

        /// <summary>
        /// Reports a failure of an operation that is being retried.
        /// </summary>
        private void OnException(CopterBatchOperationType operation, Exception exception)
        {
            // Logged as a warning rather than thrown, so the retry loops keep going.
            Logger?.Log($"{operation}: {exception.Message}", PrireRa.Logging.Category.Warn);
        }

        #endregion avoiding water

        /// <summary>
        /// 本方法仅用作内部切换操控模式（触屏控制时会切换到智能模式从而判断陀螺仪是否已经校准完成、触屏控制返航功能等）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task SetMobileControlAsync()
        {
            // Packs the hovering mode into the upper 16 bits and the moving mode into the lower
            // 16. For example, hovering value H and moving value M give H × 65536 + M, sent as the
            // float `param1`.
            uint psp2 = (uint)EHMode.HoveringMode.Fixed_point << 16 | (uint)EHMode.MovingMode.Manual;
            // The same command is sent three times, 200 ms apart, with no reply awaited.
            for (int ccc = 0; ccc < 3; ccc++)
            {
                await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.TRIGGER_CAM_ROLL,
                    param1 = psp2
                });
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Sends a local takeoff with the altitude in `param2`, waits 400 ms and returns true
        /// without checking any reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected async Task<bool> TakeOffAsyncOld(float alt = 10)
        {
            await _internalCopter!.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter!.sysid,
                target_component = _internalCopter!.compid,
                command = (ushort)MAV_CMD.NAV_TAKEOFF_LOCAL,
                param1 = 0,
                param2 = alt
            });
            await Task.Delay(400);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task WriteMissionAsyncOld(IMission mission)
        {
            // Only a takeoff at sequence 0 uses the absolute global frame; every other item uses
            // altitude relative to home.
            var fm = mission.Command == FlightCommand.TakeOff && mission.Sequence == 0 ? MAV_FRAME.GLOBAL : MAV_FRAME.GLOBAL_RELATIVE_ALT_INT;
            var packet = new mavlink_mission_item_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)mission.Command,
                current = 0,
                autocontinue = 1,
                frame = (byte)fm,
                x = (float)mission.Latitude,
                y = (float)mission.Longitude,
                z = mission.Altitude,
                param1 = mission.Param1,
                param2 = mission.Param2,
                param3 = mission.Param3,
                param4 = mission.Param4,
                seq = mission.Sequence
            };
            // Sent as a single item with no acknowledgement awaited; the returned task completes
            // when the packet is generated.
            return _internalCopter.GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_ITEM, packet);
        }

        /// <summary>
        /// Decodes the battery-alarm bits of an info-bits packet into `BMS.ErrorsInfo` and raises
        /// `RaiseBatteryErrorOccurred` if any decoded alarm is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeInfoBitsPacket(byte[] buffer)
        {
            // Records when this packet last arrived.
            _hasBmsTimeForOldFs = DateTime.Now;
            // The payload starts at offset 6 of the raw buffer, after the header.
            var packet = PrireRa.Protocols.MavlinkUtil.ByteArrayToStructure<mavlink_info_bits_t>(buffer, 6);
            // Computed from the whole value before the shifts, so bits above bit 8 also count as
            // an error even though none of the flags below reads them.
            BMS.HasBmsError = packet.bms_info != 0;

            // Bits are read from the least significant upward: bit 0 low battery, bit 1
            // communication failure, bit 2 discharge overload, and so on up to bit 8 temperature
            // warning. For example, `bms_info` = 5 sets low battery and discharge overload.
            BMS.ErrorsInfo.IsBatteryLow = packet.bms_info % 2 != 0;//A1
            packet.bms_info >>= 1;
            BMS.ErrorsInfo.IsBatteryCommunicationFailure = packet.bms_info % 2 != 0 ? BMSAlarmLevelType.BatteryCommunicationFailure : BMSAlarmLevelType.Noraml;//A3
            packet.bms_info >>= 1;
            BMS.ErrorsInfo.IsBatteryDischargeCurrentOverload = packet.bms_info % 2 != 0;//A4
            packet.bms_info >>= 1;
            BMS.ErrorsInfo.IsBatteryVoltageLow = packet.bms_info % 2 != 0;//A5
            packet.bms_info >>= 1;
            BMS.ErrorsInfo.IsBatterySingleVoltageLow = packet.bms_info % 2 != 0;//A6
            packet.bms_info >>= 1;
            BMS.ErrorsInfo.IsBatteryVoltageDifferenceTooLarge = packet.bms_info % 2 != 0;//A7
            packet.bms_info >>= 1;
            BMS.ErrorsInfo.IsBatteryTemperatureHigh = packet.bms_info % 2 != 0;//A8
            packet.bms_info >>= 1;
            BMS.ErrorsInfo.IsBatteryTemperatureLow = packet.bms_info % 2 != 0;//A9
            packet.bms_info >>= 1;
            BMS.ErrorsInfo.IsBatteryTemperatureWarning = packet.bms_info % 2 != 0;//A10

            // The event fires only when at least one of the nine decoded alarms is on, not for
            // other bits alone.
            if (BMS.ErrorsInfo.IsBatteryLow || BMS.ErrorsInfo.IsBatteryCommunicationFailure != BMSAlarmLevelType.Noraml || BMS.ErrorsInfo.IsBatteryDischargeCurrentOverload || BMS.ErrorsInfo.IsBatteryVoltageLow || BMS.ErrorsInfo.IsBatterySingleVoltageLow || BMS.ErrorsInfo.IsBatteryVoltageDifferenceTooLarge || BMS.ErrorsInfo.IsBatteryTemperatureHigh || BMS.ErrorsInfo.IsBatteryTemperatureLow || BMS.ErrorsInfo.IsBatteryTemperatureWarning)
            {
                RaiseBatteryErrorOccurred(BMS.ErrorsInfo);
            }
        }

        /// <summary>
        /// Encodes a power command as flags in `param1`..`param6` of a single COMMAND_LONG.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ControlPowerAsync(PowerCommands comm)
        {
            await _internalCopter.GeneratePacketAsync(MAVLINK_MSG_ID.COMMAND_LONG, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.TRIGGER_CAM_PITCH,
                param1 = comm == PowerCommands.Vindictive ? 1 : 0,
                param2 = comm == PowerCommands.PowerIdles || comm == PowerCommands.PowerWakeUp ? 1 : 0,
                param3 = (ushort)comm % 2 == 0 ? 1 : 0,
                param4 = comm == PowerCommands.PmuDown ? 1 : 0,
                param5 = comm == PowerCommands.Vindictive ? 1 : 0,
                param6 = comm == (PowerCommands)6 ? 1 : 0
            });
        }

        /// <summary>
        /// Forwards the three bytes unchanged as `param1`..`param3`.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task PowerBalanceAsync(byte p5, byte p6, byte p7)
        {
            await _internalCopter.GeneratePacketAsync(MAVLINK_MSG_ID.COMMAND_LONG, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.TRIGGER_CAM_STABILIZE,
                param1 = p5,
                param2 = p6,
                param3 = p7
            });
        }

        /// <summary>
        /// Sends the mount-mode command with `param1` 1 and no arguments from the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SwitchFCSAsync()
        {
            await _internalCopter.GeneratePacketAsync(MAVLINK_MSG_ID.COMMAND_LONG, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (ushort)MAV_CMD.TRIGGER_CAM_MOUNT_MODE,
                param1 = 1,
                param2 = 0
            });
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConfigureFileSender()
        {
            // SendFileAsync, SendOTAFileAsync and CancelFileSending use the sender, so it is made
            // with the copter.
            _fileSender = new FileSender(this);
        }

        /// <summary>
        /// Does nothing if `ConfigureFileSender` was never called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseFileSender()
        {
            _fileSender?.Dispose();
        }
    }
#pragma warning restore CS0618 // 类型或成员已过时
}
