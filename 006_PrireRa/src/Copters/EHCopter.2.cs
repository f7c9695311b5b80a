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
using MAVLink;
using System.Collections.Concurrent;

namespace PrireRa.Copters
{
#pragma warning disable CS0618 // 类型或成员已过时
    public partial class EHCopter : CopterImplSharedPart, ICopter
    {
        #region private methods

        /// <summary>
        /// Decodes an 8-byte device report. Byte 1 is the state, bytes 2..5 carry the version, and
        /// bytes 6..7 carry the serial code.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LoadDevice BytesToDevice(byte[] bytes, out string version)
        {
            version = null;
            // Input shorter than 8 bytes, or null, returns null and leaves the version null.
            if (bytes != null && bytes.Length >= 8)
            {
                var loadingDevice = new LoadDevice { State = (LoadDeviceState)bytes[1] };

                if (loadingDevice.State == LoadDeviceState.RCVersion)
                {
                    // An RC version is just the single byte, for example "7". Other states leave
                    // the version null.
                    version = bytes[2].ToString();
                }
                else if (loadingDevice.State == LoadDeviceState.Release)
                {
                    // Example: bytes 2..5 = 1, 4, 0x10, 0x00 give "1.4.16"; the last part is a
                    // little-endian UInt16 on the usual x86 and x64 hosts.
                    version = string.Format("{0}.{1}.{2}", bytes[2], bytes[3], BitConverter.ToUInt16(bytes, 4));
                }

                // Bytes 6 and 7 are read as a two-character serial code, so the length check above
                // must stay at 8 or more. Encoding.Default is the machine's ANSI code page, so the
                // same bytes can decode differently on other systems.
                var snCode = Encoding.Default.GetString(bytes, 6, 2);

                // Both characters must fall between '0' and 'Z' in character order. This range
                // also lets through the punctuation that sits between the digits and the
                // upper-case letters.
                if (snCode[0] >= '0' && snCode[0] <= 'Z' && snCode[1] >= '0' && snCode[1] <= 'Z')
                {
                    loadingDevice.SNCode = snCode;
                }
                else
                {
                    // Any code outside that range is replaced with "00", so the serial code is
                    // never null on a returned device.
                    loadingDevice.SNCode = "00";
                }

                return loadingDevice;
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TrySetAsReply(byte replyId, mavlink_ballcam_rpy_t dataReply)
        {
            // Passes the raw reply payload to the waiting request with this id.
            _canReqNRlyMgr.TrySetReply(replyId, dataReply.data, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task HandleCANTransReply(uint sid, byte[] data, byte seq,
            mavlink_ballcam_rpy_t stuctRpy)
        {
            // This branch is for mission action acknowledgements. The sid matches and data bytes 4
            // and 5 are 0x03 and 0x02.
            if (sid == 0xffff06 && data[4] == 0x03 && data[5] == 0x02)
            {
                // In the reply payload, byte 0 is the mission item position and byte 4 is its
                // status.
                var pos = stuctRpy.data[0];
                var success = (EHMissionActionStatus)stuctRpy.data[4];

                // Replies for positions with no registered action are dropped.
                if (_missionActions.TryGetValue(pos, out var single))
                {
                    await single.TrySetReply(pos, success);
                }
            }
            else if (sid == 0x9fffffa0)
            {

            }
            else
            {
                // The file sender sees every other reply first. The reply manager then gets it,
                // keyed by data byte 4.
                await _fileSender.TryProcessAsync(seq, sid, data);
                // Masking with byte.MaxValue keeps the cast within 0..255, which is the range of
                // request ids the reply manager is keyed by here.
                TrySetAsReply((byte)(data[4] & byte.MaxValue), stuctRpy);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void InternalCopter_CANDataReplied(object sender, CANDataRepliedEventArgs e)
        {
            // The 80 ms delay runs before the reply is handled. Handling then runs on a
            // thread-pool continuation instead of the event thread.
            await Task.Delay(80).ContinueWith((t) =>
            {
                try
                {
                    // The lock only covers starting the handler. The async work it starts runs on
                    // after the lock is released.
                    lock (this)
                    {
                        // The task is discarded, so exceptions thrown after its first await never
                        // reach this catch.
                        _ = HandleCANTransReply(e.replied.sid, e.replied.data, e.replied.seq, e.replied.replyData);
                    }
                }
                catch
                {

                }
            });
        }

        #endregion

        #region ICopter implementation

        public async Task<CCUResultType> SetCCU1Async(CCU1ConfigParam param, CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            // The request id is created before sending and carries a lifetime in seconds. For
            // example, 5000 ms becomes 5.0 s.
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            //发送请求数据
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU1_SET_PARAM,
                    param1 = (float)param.BitsForCCU1,
                    param2 = TransferToFloat(requestId),
                    param3 = TransferToFloat(0),
                    param4 = param.IsSetMainLightColorAsWhite1 ? 0x01 : 0x00,
                    param5 = param.IsSetMainLightColorAsWhite2 ? 0x01 : 0x00,
                    param6 = param.MainLightBrightness1,
                    param7 = param.MainLightBrightness2
                });
            // The caller's token is linked with a local source so that either one ends the wait.
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            // Reply codes are 1 for success, 2 for failure and 3 for cancelled. Anything else is
            // reported as a timeout.
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        public async Task<CCUResultType> SetCCU2Async(CCU2ConfigParam param, CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU2_SET_PARAM,
                    param1 = (float)param.BitsForCCU2,
                    param2 = TransferToFloat(requestId),
                    param3 = TransferToFloat(0),
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        public async Task<CCUResultType> SetCCU1ExAsync(CCU1ConfigParamEx param, CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU1_SET_PARAM_EX,
                    param1 = param.Param1Mask,
                    param2 = param.Param1Value,
                    param3 = TransferToFloat(requestId),
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        public async Task<CCUGettingParamResult> GetCCUAsync(Param2ForCCUNumber ccuNumber, CancellationTokenSource cts,
            int timeoutMillSec = 5000)
        {
            try
            {
                // The result object is published in a field so that the packet handler in
                // InnerSetSignalForGettingCCU can fill it. Only one read can be in flight at a
                // time.
                var result = new CCUGettingParamResult();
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
                CancellationTokenSource tokenSource =
                    CancellationTokenSource.CreateLinkedTokenSource(cts.Token, result.CcuCreator.Token);
                // The delay is tied to the caller's token. Cancelling it skips this continuation,
                // so the signal is not set and the wait below runs until its own timeout.
                _ = Task.Delay(timeoutMillSec, cts.Token).ContinueWith((t) =>
                {
                    tokenSource.Cancel();
                    result.CcuGetSignal.Set();
                });
                await Task.Run(() =>
                {
                    // Waits on the signal with the same timeout, so the method returns within
                    // about timeoutMillSec even if no reply arrives.
                    WaitHandle.WaitAny(new[] { result.CcuGetSignal.WaitHandle }, timeoutMillSec);
                }, CancellationToken.None);
                return result;
            }
            finally
            {
                // Clearing the field makes any late reply after return find null and be ignored.
                _gettingParamResult = null;
            }
        }

        public async Task<CCUResultType> LockCCU(CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU_CONFIG_PLUS,
                    param1 = (float)AircraftControlConfigPlus.Lock,
                    param2 = TransferToFloat(requestId),
                    param3 = TransferToFloat(0),
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        public async Task<CCUResultType> UnlockCCU(CancellationTokenSource cts, int timeoutMillSec = 5000)
        {
            var requestId = _canReqNRlyMgr.NewRequestID(timeoutMillSec / 1000.0);
            var repCts = new CancellationTokenSource();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76,
                new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.CAN_CCU_CONFIG_PLUS,
                    param1 = (float)AircraftControlConfigPlus.Unlock,
                    param2 = TransferToFloat(requestId),
                    param3 = TransferToFloat(0),
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
            var isOk = await _canReqNRlyMgr.WaitReply(requestId,
                CancellationTokenSource.CreateLinkedTokenSource(cts.Token, repCts.Token).Token);
            switch (isOk)
            {
                case 1:
                    return CCUResultType.Succeeded;
                case 2:
                    return CCUResultType.Failed;
                case 3:
                    return CCUResultType.Cancelled;
                default:
                    return CCUResultType.Timeout;
            }
        }

        public async Task DoCCUDataAsync(uint canId, byte[] data)
        {
            // The payload rides after the command, and param2 carries its length so the receiver
            // can frame it. A null data array throws here.
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.CAN_TRANSMIT_LARGE,
                param1 = canId,
                param2 = data.Length,
                param3 = 0,
                param4 = 0,
                param5 = 0,
                param6 = 0,
                param7 = 0
            }, data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InnerSetSignalForGettingCCU(ref mavlink_command_long_t packet)
        {
            // Replies that arrive when no read is pending are ignored.
            if (_gettingParamResult != null)
            {
                _gettingParamResult.Result = CCUResultType.Succeeded;
                // param1 of the reply chooses which CCU layout the bits are decoded with. Other
                // values leave both params unset but still report success.
                var p2 = (Param2ForCCUNumber)(int)packet.param1;
                // The bit mask arrives as a float value. Bits above 24 can be lost in that form.
                var bittingValue = TransferToUint(packet.param2);
                switch (p2)
                {
                    case Param2ForCCUNumber.CCU1:
                        // Bit layout for CCU1: bits 0..3 are fans, 4..7 are motor apertures, 8..9
                        // are the two-colour light, 11..12 are door lights, 13..16 are
                        // electromagnets and 17..18 are light guide tubes.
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
                        // Bit layout for CCU2: bits 0..2 are relays, 3..4 are headlights, 5..7 are
                        // flashing lights and 8..11 are arm lights.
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
                // Setting the signal releases the waiter in GetCCUAsync.
                _gettingParamResult.CcuGetSignal.Set();
            }
        }

        /// <summary>
        /// Numeric conversion from uint to float. Values up to 16777216 are exact, and larger ones
        /// round to the nearest representable float.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float TransferToFloat(uint value)
        {
            return value;
        }

        /// <summary>
        /// Truncates toward zero. A received 3.9f becomes 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint TransferToUint(float value)
        {
            return (uint)value;
        }

        /// <summary>
        /// Index 0 means the signal was set and index 1 means the token was cancelled.
        /// WaitHandle.WaitTimeout (258) falls through to Timeout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CCUResultType WaitForSetSignal(ManualResetEventSlim ccuSignal, CancellationTokenSource cts, int timeoutMillSec)
        {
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


        public async Task<Tuple<bool, int, int>> TestCommLatencyAsync(CancellationToken token, int millSec = 3000)
        {
            var data = new byte[80];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)i;
            }

            for (int i = 0; i < 10; i++)
            {
                await _internalCopter.WriteStreamAsync(data);
            }
            DateTime now = DateTime.Now;
            for (int count = 0; count < 883; count++)
            {
                await _internalCopter.WriteStreamAsync(data);
            }
            System.Diagnostics.Debug.WriteLine($"total time = {(DateTime.Now - now).TotalMilliseconds}");

            return null;
        }

        #endregion

        #region Implements of ICopter

        public event EventHandler<string> ReceivedGettingCopterId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                EventHandler<string> current;
                EventHandler<string> updated;
                do
                {
                    // Lock-free subscribe: the loop retries until no other thread has replaced the
                    // delegate in between.
                    current = awl;
                    updated = (EventHandler<string>)Delegate.Combine(current, value);
                } while (Interlocked.CompareExchange(ref awl, updated, current) != current);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                EventHandler<string> current;
                EventHandler<string> updated;
                do
                {
                    // Removal uses the same compare-and-swap retry as add.
                    current = awl;
                    updated = (EventHandler<string>)Delegate.Remove(current, value);
                } while (Interlocked.CompareExchange(ref awl, updated, current) != current);
            }
        }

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
                    // A timeout does not throw. It returns whatever id was stored last, which may
                    // be null or stale.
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
            // The id must be at least 24 ASCII bytes, or the ToUInt32 reads below throw. Only the
            // first 24 bytes are sent, 4 per parameter.
            var bytes = Encoding.ASCII.GetBytes(copterId);
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.CAN_SET_CPUINFO,
                param1 = 0x00,
                param2 = BitConverter.ToUInt32(bytes, 0),
                param3 = BitConverter.ToUInt32(bytes, 4),
                param4 = BitConverter.ToUInt32(bytes, 8),
                param5 = BitConverter.ToUInt32(bytes, 12),
                param6 = BitConverter.ToUInt32(bytes, 16),
                param7 = BitConverter.ToUInt32(bytes, 20)
            });
        }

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
                    // On timeout this returns the last stored FCU id.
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
            // The FCU id needs at least 12 ASCII bytes, or the reads below throw. Only 12 bytes
            // are sent.
            var bytes = Encoding.ASCII.GetBytes(fcuId);
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.CAN_SET_CPUINFO,
                param1 = 0x01,
                param2 = BitConverter.ToUInt32(bytes, 0),
                param3 = BitConverter.ToUInt32(bytes, 4),
                param4 = BitConverter.ToUInt32(bytes, 8)
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseGotCopterId(ref mavlink_command_long_t commandLong)
        {
            ////construct copter id
            _copterIdTemp = ConstructCopterId(ref commandLong);

            //signal the waiter
            _signalForGetCopterId.Set();

            ///raise event for the listener
            awl?.Invoke(this, _copterIdTemp);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseGotFcuId(ref mavlink_command_long_t commandLong)
        {
            ////construct fcu id
            _fcuIdTemp = ConstructFcuId(ref commandLong);

            //then signal the waiter
            _signalForGetFcuId.Set();
        }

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
            // Reads the little-endian bytes of six float params, 24 in all, and removes NUL
            // padding. For example, "AB\0\0" becomes "AB".
            return Encoding.ASCII.GetString(bytes.ToArray()).Replace("\0", string.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConstructFcuId(ref mavlink_command_long_t commandLong)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(commandLong.param2));
            bytes.AddRange(BitConverter.GetBytes(commandLong.param3));
            bytes.AddRange(BitConverter.GetBytes(commandLong.param4));
            // Same decoding as the copter id, but only three params, 12 bytes in all.
            return Encoding.ASCII.GetString(bytes.ToArray()).Replace("\0", string.Empty);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> GetParamListAsync(Action<string, float?> GotOneParamCallBack)
        {
            var result = false;
            // The handler lives only between subscribe and unsubscribe below. Each tuning message
            // fills one named line for the callback.
            async void InternalCopter_ReceivedPacket(object sender, MAVLink.MAVLinkMessage e)
            {
                if (e.msgid == (byte)MAV_RMTTUN.PID)
                {
                    // Unknown tune codes map to null and are skipped.
                    var res = (MAV_RMTTUN)(byte)e.data["tune"] switch
                    {
                        MAV_RMTTUN.PID_M => "RATE_MTOR",
                        MAV_RMTTUN.PID_I => "ATTI_RATE",
                        MAV_RMTTUN.PID_E => "GPS_SLOW",
                        MAV_RMTTUN.PID_MC_X => "APOS_XY_P",
                        MAV_RMTTUN.PID_MC_Z => "APOS_Z_P",
                        MAV_RMTTUN.PID_MC_VX => "GPS_XY_P",
                        MAV_RMTTUN.PID_MC_OBS => "OBSMVV_P",
                        MAV_RMTTUN.PID_MC_ULD => "ULDQ_XY_P",
                        MAV_RMTTUN.PID_MC_Q => "ULSQ_XY_P",
                        _ => null
                    };
                    if (res != null)
                    {
                        var gotValues = new StringBuilder();
                        // param_count is the number of param_N fields to read, starting at
                        // param_1.
                        var p = (byte)e.data["param_count"];
                        for (int i = 0; i < p; i++)
                        {
                            var param = BitConverter.ToSingle(e.data.Td[$"param_{i + 1}"], 0);
                            gotValues.Append(param).Append(",");
                        }
                        // The output format is the name, a space, then comma-separated values, for
                        // example "ATTI_RATE 1.2,0.5,0".
                        GotOneParamCallBack($"{res} {gotValues.ToString().TrimEnd(',')}", null);
                    }
                }
                else if (e.msgid == (byte)MAV_RMTTUN.MOTO_POS_PID)
                {
                    var res = (MAV_RMTTUN)(byte)e.data["tune"] switch
                    {
                        MAV_RMTTUN.PID_M => "MOTO_R_RATE_MTOR",
                        MAV_RMTTUN.PID_I => "MOTO_R_ATTI_RATE",
                        MAV_RMTTUN.PID_E => "MOTO_R_GPS_SLOW",
                        MAV_RMTTUN.PID_MC_X => "HOVER_R_APOS_XY_P",
                        MAV_RMTTUN.PID_MC_Z => "HOVER_R_APOS_Z_P",
                        MAV_RMTTUN.PID_MC_VX => "HOVER_R_GPS_XY_P",
                        MAV_RMTTUN.PID_MC_OBS => "R_OBSMVV_P",
                        MAV_RMTTUN.PID_MC_ULD => "R_ULDQ_XY_P",
                        MAV_RMTTUN.PID_MC_Q => "R_ULSQ_XY_P",
                        _ => null
                    };
                    if (res != null)
                    {
                        var gotValues = new StringBuilder();
                        var p = (byte)e.data["param_count"];
                        for (int i = 0; i < p; i++)
                        {
                            var param = BitConverter.ToSingle(e.data.Td[$"param_{i + 1}"], 0);
                            gotValues.Append(param).Append(",");
                        }
                        GotOneParamCallBack($"{res} {gotValues.ToString().TrimEnd(',')}", null);
                    }
                }
                else if (e.msgid == (byte)MAV_RMTTUN.MOTO_KALMAN)
                {
                    var res = (MAV_RMTTUN)(byte)e.data["tune"] switch
                    {
                        MAV_RMTTUN.PID_M => "MOTO_R_AHRS_GPS_GAIN",
                        MAV_RMTTUN.PID_I => "MOTO_R_GPS_XY_P",
                        MAV_RMTTUN.PID_E => "MOTO_R_GPS_SLOW",
                        MAV_RMTTUN.PID_MC_X => "MOTO_R_APOS_XY_P",
                        MAV_RMTTUN.PID_MC_Z => "MOTO_R_APOS_Z_P",
                        MAV_RMTTUN.PID_MC_VX => "ACC_FIX_APOS_P",
                        MAV_RMTTUN.PID_MC_OBS => "ACC_FIX_APOS_I",
                        MAV_RMTTUN.PID_MC_ULD => "ACC_FIX_APOS_D",
                        MAV_RMTTUN.PID_MC_Q => "ACC_FIX_APOS_MAX",
                        _ => null
                    };
                    if (res != null)
                    {
                        var gotValues = new StringBuilder();
                        var p = (byte)e.data["param_count"];
                        for (int i = 0; i < p; i++)
                        {
                            var param = BitConverter.ToSingle(e.data.Td[$"param_{i + 1}"], 0);
                            gotValues.Append(param).Append(",");
                        }
                        GotOneParamCallBack($"{res} {gotValues.ToString().TrimEnd(',')}", null);
                    }
                }
            }
            try
            {
                //订阅PID参数的返回值事件
                _internalCopter.ReceivedPacket += InternalCopter_ReceivedPacket;
                //通知信控发送PID参数
                await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.DO_SET_GET_PID,
                    confirmation = 0,
                    param1 = 1 << (byte)InnerTuneTargets.Attitude | 1 << (byte)InnerTuneTargets.Position | 1 << (byte)InnerTuneTargets.GPS | 1 << (byte)InnerTuneTargets.Motos_Attitude | 1 << (byte)InnerTuneTargets.Motos_Position | 1 << (byte)InnerTuneTargets.Motos_GPS | 1 << (byte)InnerTuneTargets.GPS_FLYING_FIXED_OFFSET,
                    param2 = 0,
                    param3 = 0,
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0
                });
                // True only means the request was sent. Replies are collected during the 2 s
                // window that follows.
                result = true;
                await Task.Delay(2000);
            }
            finally
            {
                //注销订阅的PID单个参数返回值事件
                _internalCopter.ReceivedPacket -= InternalCopter_ReceivedPacket;
            }
            return result;
        }


        #region avoiding water

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task OpenLandGear(CancellationTokenSource cts = default)
        {
            if (cts == null)
            {
                cts = new CancellationTokenSource();
            }
            // The gear command is sent in two rounds. Each round retries every 500 ms until the
            // status is confirmed or the round is cancelled.
            for (int i = 0; i < 2; i++)
            {
                while (!cts!.IsCancellationRequested)
                {
                    if (await DoLandGearCommand(LandGearCommand.GEAR_UP_BY_AP, LandGearStatus.GEAR_DOWN, cts))
                    {
                        break;
                    }
                    OnException(CopterBatchOperationType.LandingGear, DoLandGearRetryException.Instance);
                    await Task.Delay(500, CancellationToken.None);
                }
                // After cancellation a fresh source is made, so the second round still runs. The
                // caller's cancellation only ends the current round.
                if (cts!.IsCancellationRequested)
                {
                    cts = new CancellationTokenSource();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task CloseLandGear(CancellationTokenSource cts = default)
        {
            if (cts == null)
            {
                cts = new CancellationTokenSource();
            }
            // The two rounds follow the same rule as OpenLandGear: cancelling ends only the
            // current round.
            for (int i = 0; i < 2; i++)
            {
                while (!cts!.IsCancellationRequested)
                {
                    if (await DoLandGearCommand(LandGearCommand.GEAR_DOWN_BY_AP, LandGearStatus.GEAR_UP, cts))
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected async Task<bool> DoLandGearCommand(LandGearCommand command,
            LandGearStatus OkStatus,
            CancellationTokenSource cts)
        {
            // One command value is cast to both the MAV landing-gear code and the FlightCommand
            // key, so the two enums must share the same numbers.
            var secondary = (MAV_LANDING_GEAR)command;
            var secondaryKnowCmd = (FlightCommand)command;
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.TRIGGER_CAM_STABILIZE,
                param1 = (byte)secondary
            });
            await Task.Delay(200, CancellationToken.None);
            // If no acknowledgement action is registered yet, the command is sent once more before
            // the lookup is checked again.
            if (!_flightCommandActions.TryGetValue(secondaryKnowCmd, out var action) || action.Node == null)
            {
                await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
                {
                    target_system = _internalCopter.sysid,
                    target_component = _internalCopter.compid,
                    command = (byte)MAV_CMD.TRIGGER_CAM_STABILIZE,
                    param1 = (byte)secondary
                });
                await Task.Delay(200, CancellationToken.None);
            }

            // Without a registered action there is nothing to wait on, so the attempt counts as
            // failed and the caller retries.
            if (action == null)
            {
                return false;
            }
            // Waits up to 3 s for the gear to report OkStatus.
            return await action.TrySetReply(command,
                    3 * 1000,
                    cts.Token,
                    OkStatus);
        }

        #endregion avoiding water

        /// <summary>
        /// 本方法仅用作内部切换操控模式（触屏控制时会切换到智能模式从而判断陀螺仪是否已经校准完成、触屏控制返航功能等）
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task SetMobileControlAsync()
        {
            // The hovering mode goes in the upper 16 bits and the moving mode in the lower 16.
            uint psp2 = (uint)EHMode.HoveringMode.Fixed_point << 16 | (uint)EHMode.MovingMode.Manual;
            // Sent three times, 200 ms apart, with no acknowledgement awaited.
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
        protected async Task<bool> SetModeCoreAsyncOld(FlightMode mode, int millisecondsTimeout = 5000)
        {
            float param1;
            if (mode.GetMode() == EHMode.HoveringMode.Returning_to_home)
            {
                return true;
            }
            // The same mode value is packed into both 16-bit halves. Returning to home is skipped
            // entirely above.
            param1 = (uint)mode.GetMode() << 16 | (uint)mode.GetMode();
            await _internalCopter.GeneratePacketAsync<mavlink_command_long_t>(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = 176,
                param1 = param1
            });
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task WriteMissionAsyncOld(IMission mission)
        {
            // Only a takeoff at sequence 0 uses the absolute global frame. All other items use
            // relative altitude.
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
            return _internalCopter.GeneratePacketAsync(39, packet);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeInfoBitsPacket(byte[] buffer)
        {
            // The receive time is recorded before decoding, even if the later fields raise
            // nothing.
            _hasBmsTimeForOldFs = DateTime.Now;
            var packet = PrireRa.Protocols.MavlinkUtil.ByteArrayToStructure<mavlink_info_bits_t>(buffer, 6);
            // Any nonzero bit marks a BMS error, including bits beyond those decoded below.
            BMS.HasBmsError = packet.bms_info != 0;

            // Each flag reads the lowest bit, then shifts right by one. Order matters: for
            // example, bms_info 0b101 sets low battery and discharge overload.
            BMS.ErrorsInfo.IsBatteryLow = packet.bms_info % 2 != 0;//A1
            packet.bms_info >>= 1;
            // In this bit the meaning is inverted compared with the others: a set bit maps to
            // Noraml.
            BMS.ErrorsInfo.IsBatteryCommunicationFailure = packet.bms_info % 2 != 0 ? BMSAlarmLevelType.Noraml : BMSAlarmLevelType.BatteryCommunicationFailure;//A3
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

            if (BMS.ErrorsInfo.IsBatteryLow || BMS.ErrorsInfo.IsBatteryCommunicationFailure != BMSAlarmLevelType.BatteryCommunicationFailure || BMS.ErrorsInfo.IsBatteryDischargeCurrentOverload || BMS.ErrorsInfo.IsBatteryVoltageLow || BMS.ErrorsInfo.IsBatterySingleVoltageLow || BMS.ErrorsInfo.IsBatteryVoltageDifferenceTooLarge || BMS.ErrorsInfo.IsBatteryTemperatureHigh || BMS.ErrorsInfo.IsBatteryTemperatureLow || BMS.ErrorsInfo.IsBatteryTemperatureWarning)
            {
                RaiseBatteryErrorOccurred(BMS.ErrorsInfo);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ControlPowerAsync(PowerCommands comm)
        {
            await _internalCopter.GeneratePacketAsync(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.TRIGGER_CAM_PITCH,
                param1 = comm == PowerCommands.Vindictive ? 1 : 0,
                param2 = (ushort)comm == 2 || (ushort)comm == 3 ? 1 : 0,
                param3 = (ushort)comm % 2 == 0 ? 1 : 0,
                param4 = comm == (PowerCommands)4 ? 1 : 0,
                param5 = comm == (PowerCommands)5 ? 1 : 0,
                param6 = comm == (PowerCommands)6 ? 1 : 0
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task PowerBalanceAsync(byte p5, byte p6, byte p7)
        {
            await _internalCopter.GeneratePacketAsync(76, new mavlink_command_long_t
            {
                target_system = _internalCopter.sysid,
                target_component = _internalCopter.compid,
                command = (byte)MAV_CMD.TRIGGER_CAM_STABILIZE,
                param1 = p5,
                param2 = p6,
                param3 = p7
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SwitchFCSAsync()
        {
            await _internalCopter.GeneratePacketAsync(76, new mavlink_command_long_t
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
            // The file sender is the one that receives CAN replies in HandleCANTransReply, so it
            // has to exist before replies arrive.
            _fileSender = new FileSender(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseFileSender()
        {
            // Safe to call when the sender was never created.
            _fileSender?.Dispose();
        }
    }
#pragma warning restore CS0618 // 类型或成员已过时
}
