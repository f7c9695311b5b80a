using PrireRa.Geography;
using PrireRa.Helpers;
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart
        , ICopter
        , ICopterStatus
        , IVisibleStatus
        , ILocation
        , ILocation2D
        , IAttitude
        , ICopterEvents
        , ICopterActions
        , ICopterActionsSharedByCopterManager
        , ICopterMissionActions
        , ICopterCommunication
        , INotifyPropertyChanged
        , IDisposable
    {
      
        #region 获取参数列表

        public async Task<bool> GetingParamListAsync(Action<string, float?> GotOneParamCallBack)
        {
            bool bRet = false;

            // A second call while a fetch is running returns false at once and does not reset the
            // shared state.
            if (this._isRequestingParamList == false)
            {
                //正在获取飞行器参数列表
                this._isRequestingParamList = true;

                this.ParamIndex = 0;

                this.ParamCount = 0;

                this._GotOneParamCallBack = GotOneParamCallBack;

                // The list is cleared before subscribing, so the count compared against ParamCount
                // holds only this fetch's replies.
                _internalCopter.param.Clear();

                _internalCopter.ReceiveParamEvent += InternalCopter_ReceiveParamEvent;

                //3.0飞行器在不得到此消息时会重复发此消息
                for (int j = 3; j > 0; j--)
                {
                    await _internalCopter.GetParamsListAsync();

                    //waiting for all param back。
                    this._startTimeGettingParamList = System.DateTime.Now;

                    // Wait up to 5 s per attempt, until the first reply has set ParamCount and
                    // every parameter has arrived.
                    while (DateTime.Now - this._startTimeGettingParamList < TimeSpan.FromSeconds(5)
                        && (this.ParamCount == 0 || (_internalCopter.param.Count < this.ParamCount)))
                    {
                        await Task.Delay(100);
                    }

                    // Stop retrying once the list is complete; otherwise request the whole list
                    // again, for at most 3 attempts.
                    if (this.ParamCount != 0 && (_internalCopter.param.Count >= this.ParamCount)) break;
                }

                // Unsubscribe after the attempts so that later parameter messages do not call the
                // callback.
                _internalCopter.ReceiveParamEvent -= InternalCopter_ReceiveParamEvent;

                //正在获取飞行器参数列表
                this._isRequestingParamList = false;

                // If no reply ever came, ParamCount is still 0, so this is true even when nothing
                // was received.
                if (_internalCopter.param.Count >= this.ParamCount)
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        #endregion

        #region CCU 2019-5-14
        
        //MAVLINK 3 启动CCU状态查询
        public async Task<CCUResultType> DoSetCCU()
        {
            if (_internalCopter == null)
                return CCUResultType.Disconnected;

            // The command is sent only while the result is still Busying; once a final result is
            // stored, later calls return it without sending again.
            if (_ccuSetResult == CCUResultType.Busying)
            {
                await _internalCopter.DoCommandAsync(MAV_CMD.STG_CCU, (int)CCUCmdType.SET).ConfigureAwait(false);

                // This blocks the calling thread until the signal arrives; a Busying result leaves
                // the stored result unchanged, so a later call retries.
                var rt = WaitForSetSignal(_signalCcu);
                if (rt != CCUResultType.Busying)
                {
                    _ccuSetResult = rt;
                }
            }

            return this._ccuSetResult;
        }

        public async Task<CCUResultType> DoSetCCU(CancellationTokenSource cts, int timeoutMillSec)
        {
            if (_internalCopter == null)
                return CCUResultType.Disconnected;

            if (_ccuSetResult == CCUResultType.Busying)
            {
                await _internalCopter.DoCommandAsync(MAV_CMD.STG_CCU, 2, 1, 1, 0, 0, 0, 0).ConfigureAwait(false);

                var rt = WaitForSetSignal(_signalCcu, cts, timeoutMillSec);
                if (rt != CCUResultType.Busying)
                {
                    _ccuSetResult = rt;
                }
            }

            return this._ccuSetResult;
        }

        //MAVLINK 238
        public async Task<Tuple<bool, int, int>> SetLoopTest(int millSec, CancellationToken token)
        {
            if (_internalCopter != null)
            {
                // Clear the old reply before sending, so that a stale UserContext cannot pass the
                // id check below.
                this._signalCmmLatency.UserContext = null;

                this._signalCmmLatency.Reset();

                DateTime ticksTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));

                DateTime dt = System.DateTime.Now;
                long ticksSend = dt.Ticks - ticksTime.Ticks;

                mavlink_prirera_gcs_loop_test_t lparam = new mavlink_prirera_gcs_loop_test_t();
                // Ticks are 100 ns, so dividing by 10 gives microseconds since the local 1970
                // epoch. Example: 15,000,000,000,000,000 ticks becomes 1,500,000,000,000,000 µs.
                lparam.gcs_time = (ulong)(ticksSend) / 10;
                // The random id ties the reply to this request; a reply left over from an earlier
                // test carries a different id and is ignored.
                lparam.gcs_id = (ushort)new Random().Next(1000, 2000);

                await _internalCopter.GeneratePacketAsync((byte)238, lparam);


                bool bRet = false;

                try
                {
                    bRet = await Task.Run(() =>
                    {
                        return _signalCmmLatency.Wait(millSec, token);
                    });
                }
                catch (OperationCanceledException)
                {
                    var tuple = new Tuple<bool, int, int>(false, 0, 0);

                    return tuple;
                }

                if (bRet == true)
                {
                    //表示接收到值。则成功。更新UI图。
                    if (_signalCmmLatency.UserContext is mavlink_prirera_gcs_loop_test_t)
                    {
                        var dataRecived = (mavlink_prirera_gcs_loop_test_t)_signalCmmLatency.UserContext;
                        if (dataRecived.gcs_id == lparam.gcs_id)
                        {
                            dt = System.DateTime.Now;
                            long _ticksReceive = dt.Ticks - ticksTime.Ticks;

                            // Send-to-receive time in milliseconds, taken from the local clock
                            // alone.
                            long tickssend = ((long)(_ticksReceive - ticksSend)) / TimeSpan.TicksPerMillisecond;
                            // Round-trip in ms from the receive time minus the aircraft's echoed
                            // fcu_time, scaled by 10 to ticks. This assumes fcu_time uses the same
                            // microsecond-since-epoch base as gcs_time.
                            long ticksReceiveFcu = ((long)_ticksReceive - (long)dataRecived.fcu_time * 10L) / TimeSpan.TicksPerMillisecond;
                            var tuple = new Tuple<bool, int, int>(true, (int)tickssend, (int)ticksReceiveFcu);

                            return tuple;
                        }
                    }
                }
            }

            var tuple2 = new Tuple<bool, int, int>(false, 0, 0);

            return tuple2;
        }

        #endregion

        #region copterId

        private async Task<string> GetCopterIdAsync(int millisecondsTimeout, CancellationToken ct)
        {
            if (_internalCopter != null)
            {
                // Reset before sending the command, so that a reply arriving straight after the
                // send is not lost.
                this._signalForGetCopterId.Reset();
                await _internalCopter.DoCommandAsync(MAV_CMD.GET_COPTER_ID, 0, 0, 0, 0, 0, 0, 0);

                await Task.Run(() =>
                {
                    // On timeout the cached id is cleared, so null is returned instead of an older
                    // value.
                    if (!this._signalForGetCopterId.Wait(millisecondsTimeout, ct))
                    {
                        _copterIdTemp = null;
                    }
                });

                return _copterIdTemp;

            }
            return null;
        }

        private async Task SetWriteCopterId(string copterId)
        {
            if (_internalCopter != null)
            {
                byte[] bf = Encoding.ASCII.GetBytes(copterId);//编码
                float[] lp = new float[6];//写入的参数6个。
                double val = Math.Ceiling(bf.Length / 4.0);
                for (int k = 0; k < val; ++k)
                {
                    // At most 6 floats (24 bytes) fit; any longer id is cut off.
                    if (k == lp.Length /*预防保护*/)
                        break;

                    byte[] newf = new byte[4];
                    // The last chunk copies only the remaining 1–3 bytes; the rest of newf stays
                    // zero. Example: 10 bytes give chunks of 4, 4 and 2.
                    Array.Copy(bf, 4 * k, newf, 0, (((k + 1) * 4) <= bf.Length) ? 4 : (bf.Length % 4));

                    // Four ASCII bytes are carried bit-for-bit as a float, because command
                    // parameters are floats.
                    lp[k] = BitConverter.ToSingle(newf, 0);
                }

                // Parameter 1 selects write; 0 is used for reading.
                await _internalCopter.DoCommandAsync(MAV_CMD.GET_COPTER_ID, 1, lp[0], lp[1], lp[2], lp[3], lp[4], lp[5]);
            }
        }

        #endregion

        #region fcuId

        private async Task<string> GetFcuIdAsync(int millisecondsTimeout, CancellationToken ct)
        {
            if (_internalCopter != null)
            {
                // Reset before sending the command, so that a reply arriving straight after the
                // send is not lost.
                this._signalForGetFcuId.Reset();
                await _internalCopter.DoCommandAsync(MAV_CMD.GET_FCU_ID, 0, 0, 0, 0, 0, 0, 0);

                await Task.Run(() =>
                {
                    // On timeout the cached id is cleared, so null is returned instead of an older
                    // value.
                    if (!this._signalForGetFcuId.Wait(millisecondsTimeout, ct))
                    {
                        _fcuIdTemp = null;
                    }
                });

                return _fcuIdTemp;

            }
            return null;
        }

        private async Task SetWriteFcuId(string fcuId)
        {
            if (_internalCopter != null)
            {
                byte[] bf = Encoding.ASCII.GetBytes(fcuId);//编码
                float[] lp = new float[3];//写入的参数3个。
                double val = Math.Ceiling(bf.Length / 4.0);
                for (int k = 0; k < val; ++k)
                {
                    // At most 3 floats (12 bytes) fit; any longer id is cut off.
                    if (k == lp.Length /*预防保护*/)
                        break;

                    byte[] newf = new byte[4];
                    Array.Copy(bf, 4 * k, newf, 0, (((k + 1) * 4) <= bf.Length) ? 4 : (bf.Length % 4));

                    lp[k] = BitConverter.ToSingle(newf, 0);
                }

                // Parameter 1 selects write; the three unused slots are sent as zero.
                await _internalCopter.DoCommandAsync(MAV_CMD.GET_FCU_ID, 1, lp[0], lp[1], lp[2], 0, 0, 0);
            }
        }

        #endregion

        private async Task SetWriteCCUData(byte[] data, uint canId)
        {
            // Only 8-byte payloads are sent; any other input is dropped silently.
            if (data != null && data.Length == 8 && _internalCopter != null)
            {
                mavlink_ccu_msg_t lparam = new mavlink_ccu_msg_t();
                lparam.data = data;
                lparam.len = (byte)data.Length;
                lparam.can_id = canId;

                await _internalCopter.GeneratePacketAsync((byte)233, lparam);
            }
        }
    }
}
