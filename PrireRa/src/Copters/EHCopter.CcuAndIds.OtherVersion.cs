/*
 * Sends CCU and ID commands to the underlying MAVLink copter and waits for the replies. Both
 * DoSetCCU overloads send the CCU command only while the cached result is Busying, then wait on
 * _signalCcu and cache any outcome other than Busying. The ID readers reset a signal, send a read
 * command with first parameter 0, wait for the signal off the calling thread and return the
 * matching temp field. The ID writers pack ASCII text into floats, four bytes each, and send them
 * with first parameter 1.
 */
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


        #endregion

        #region CCU 2019-5-14
        
        //MAVLINK 3 启动CCU状态查询
        public async Task<CCUResultType> DoSetCCU()
        {
            if (_internalCopter == null)
                return CCUResultType.Disconnected;

            // Once a final result is cached, later calls return it without contacting the copter
            // again.
            if (_ccuSetResult == CCUResultType.Busying)
            {
                await _internalCopter.DoCommandAsync(MAV_CMD.STG_CCU, (int)CCUCmdType.SET).ConfigureAwait(false);

                var rt = WaitForSetSignal(_signalCcu);
                // A Busying result leaves the cache unchanged, so the next call sends the command
                // again.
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

            // Same flow as the overload above, but the wait can be cancelled through cts and is
            // bounded by timeoutMillSec.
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

        #endregion

        #region copterId

        private async Task<string> GetCopterIdAsync(int millisecondsTimeout, CancellationToken ct)
        {
            if (_internalCopter != null)
            {
                // Reset before sending, so a signal left over from an earlier reply cannot satisfy
                // this wait.
                this._signalForGetCopterId.Reset();
                await _internalCopter.DoCommandAsync(MAV_CMD.GET_COPTER_ID, 0, 0, 0, 0, 0, 0, 0);

                // The blocking wait runs on a pool thread, so the caller's thread is not held
                // while waiting for the reply.
                await Task.Run(() =>
                {
                    if (!this._signalForGetCopterId.Wait(millisecondsTimeout, ct))
                    {
                        // On timeout the temp value is cleared, so a stale ID is not returned.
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
                // Number of 4-byte chunks: a 10-byte ID gives Math.Ceiling(2.5) = 3 chunks.
                double val = Math.Ceiling(bf.Length / 4.0);
                for (int k = 0; k < val; ++k)
                {
                    // Only six floats fit (24 bytes), so any longer ID is cut off here.
                    if (k == lp.Length /*预防保护*/)
                        break;

                    byte[] newf = new byte[4];
                    // A full chunk copies 4 bytes, and the last partial one copies bf.Length % 4.
                    // For 10 bytes, k = 2 copies 2 bytes from offset 8 and leaves the rest zero.
                    Array.Copy(bf, 4 * k, newf, 0, (((k + 1) * 4) <= bf.Length) ? 4 : (bf.Length % 4));

                    // The four bytes are reinterpreted as a float in the machine's byte order.
                    // Slots with no text stay 0.
                    lp[k] = BitConverter.ToSingle(newf, 0);
                }

                // First parameter 1 marks a write, where GetCopterIdAsync sends 0 to request a
                // read.
                await _internalCopter.DoCommandAsync(MAV_CMD.GET_COPTER_ID, 1, lp[0], lp[1], lp[2], lp[3], lp[4], lp[5]);
            }
        }

        #endregion

        #region fcuId

        private async Task<string> GetFcuIdAsync(int millisecondsTimeout, CancellationToken ct)
        {
            if (_internalCopter != null)
            {
                this._signalForGetFcuId.Reset();
                await _internalCopter.DoCommandAsync(MAV_CMD.GET_FCU_ID, 0, 0, 0, 0, 0, 0, 0);

                await Task.Run(() =>
                {
                    if (!this._signalForGetFcuId.Wait(millisecondsTimeout, ct))
                    {
                        _fcuIdTemp = null;
                    }
                });

                // Holds whatever value is in the field once the signal is set, or null after a
                // timeout.
                return _fcuIdTemp;

            }
            return null;
        }

        private async Task SetWriteFcuId(string fcuId)
        {
            if (_internalCopter != null)
            {
                byte[] bf = Encoding.ASCII.GetBytes(fcuId);//编码
                // Three floats carry at most 12 bytes of the FCU ID.
                float[] lp = new float[3];//写入的参数3个。
                double val = Math.Ceiling(bf.Length / 4.0);
                for (int k = 0; k < val; ++k)
                {
                    if (k == lp.Length /*预防保护*/)
                        break;

                    byte[] newf = new byte[4];
                    Array.Copy(bf, 4 * k, newf, 0, (((k + 1) * 4) <= bf.Length) ? 4 : (bf.Length % 4));

                    lp[k] = BitConverter.ToSingle(newf, 0);
                }

                // Only three payload slots are used here, and the last three parameters are sent
                // as 0.
                await _internalCopter.DoCommandAsync(MAV_CMD.GET_FCU_ID, 1, lp[0], lp[1], lp[2], 0, 0, 0);
            }
        }

        #endregion

    }
}
