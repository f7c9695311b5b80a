/*
 * Starts unlock, disarm-style and special commands on the underlying MAVLink copter, each gated on
 * the copter's state or type. UnlockAsync picks an unlock routine from ApType, and arm() sends
 * DoARMAsync(false) when the copter is unlocked or arming. The two special commands go through
 * DoCommandAsync, but only when the battery version or copter model allows it.
 */
using PrireRa.Commands;
using PrireRa.Commands.UserDefinedCommands;
using PrireRa.Geography;
using PrireRa.Logging;
using PrireRa.Models;
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart, ICopter, ICopterStatus, IVisibleStatus, ILocation, ILocation2D, IAttitude, ICopterEvents, ICopterActions, ICopterActionsSharedByCopterManager, ICopterMissionActions, ICopterCommunication, INotifyPropertyChanged, IDisposable
    {
        #region ICopterActions.ConnectAsync()


        #endregion

        #region ICopterActions.UnlockAsync()
        /// <summary>
        /// Runs only while the copter is not unlocked; if it is already unlocked, or ApType is not
        /// FW, HELI or VTOL, the call finishes without doing anything.
        /// </summary>
        public async Task UnlockAsync()
        {
            if (!IsUnlocked
                && ApType == ApType.FW)
            {
                await UnlockAsFixwingAsync();
            }
            else if (!IsUnlocked
                     && ApType == ApType.HELI)
            {
                await UnlockAsHelicopterAsync();
            }
            else if (!IsUnlocked
                     && ApType == ApType.VTOL)//四轴
            {
                await UnlockAsQuadCopterAsync();
            }
        }
        #endregion

        #region 解锁过程
        async Task arm()
        {
            if (_internalCopter != null)
            {
                // With no internal copter, or when the copter is neither unlocked nor arming,
                // nothing is sent.
                if (IsUnlocked || ArmState == ArmStateType.Arming)
                {
                    // For a helicopter, the eighth channel argument is set to 1100 before the arm
                    // command; every other channel argument is null.
                    if (ApType == ApType.HELI)
                    {
                        //do some fix - bug? heli will lock automatically?
                        await SetChannelsAsyncInner(null, null, null, null, null, null, null, 1100).ConfigureAwait(false);
                        // Waits 50 ms so the channel command goes out before DoARMAsync(false).
                        await Task.Delay(50).ConfigureAwait(false);
                    }

                    await _internalCopter.DoARMAsync(false).ConfigureAwait(false);
                }
            }
        }
        #endregion

        #region ICopterActionsSharedByCopterManager Implementation
        #endregion

        #region Interfaces - ICopter - Retrieve information directly from the copter
        //copter's params


        #endregion

        #region Interfaces - ISpecialCommand

        #region 直升机开关

        public async Task StgPowerCtrlAsync(byte param5, byte param6, byte param7)
        {
            // Battery versions below V3 skip the command with no error.
            if (BMS.BMSVersion >= BMSVersionType.V3)
            {
                var param = _HeliPowerParams;

                // The first four command parameters come from the shared static array, and the
                // last three come from the caller.
                await _internalCopter.DoCommandAsync(MAV_CMD.STG_POWER_CTRL, param[0], param[1], param[2], param[3], param5, param6, param7);
            }
        }

        static public readonly float[] _HeliPowerParams = new float[] { 1, 67, 2, 0 };//int8_t stg_mode;int8_t bms_hi;int8_t bms_lo;int8_t swich_smartbattery;

        #endregion

        #region  高速模式 - 聚合¹-动能模式
        public async Task StgHbuSwitchAsync()
        {
            // Copter types other than EH216 and EH216S are silently ignored.
            if (_internalCopter != null && (CopterType == PrireRaCopterType.EH216 || CopterType == PrireRaCopterType.EH216S))
            {
                await _internalCopter.DoCommandAsync(MAV_CMD.STG_HBU_SWITCH, 1, 0, 0, 0, 0, 0, 0);
            }
        }
        #endregion
        #endregion
    }
}
