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
        /// <summary>
        /// Connect to the Fcs
        /// </summary>
        /// <returns></returns>
        public async Task ConnectAsync(AdaptationType type)
        {
            if (!IsConnected)
            {
                switch (type)
                {
                    case AdaptationType.Standard:
                        // Sets the start-of-frame byte that the internal copter uses for framing.
                        // Any value of the adaptation type other than these two leaves the
                        // previous byte in place.
                        _internalCopter.MAVLINK_STX = 25;
                        break;
                    case AdaptationType.Mavlink2:
                        _internalCopter.MAVLINK_STX = 254;
                        break;
                }
                // The main loop gets a new token on each connect. DisconnectAsync cancels it, so
                // without a fresh source here a reconnect would start out already cancelled.
                _ctsMainLoop = new CancellationTokenSource();
                await _internalCopter.ConnectAsync(_ctsMainLoop.Token).ConfigureAwait(false);

                // The connected state is taken from the internal copter rather than assumed. If
                // that connect did not succeed, this stays false, yet monitoring is still started
                // below.
                IsConnected = _internalCopter.IsConnected;

                #region 监测交互状态

                IsCheckingConnection = true;

                StartWorking();

                // Runs without being awaited, so ConnectAsync returns while monitoring continues.
                // Exceptions thrown inside it are not seen here.
                Task.Run(new Func<Task>(MonitorConnectionAsync));

                #endregion
            }
        }

        /// <summary>
        /// Connect to the Fcs with the standard adaptation
        /// </summary>
        /// <returns></returns>
        public async Task ConnectAsync()
        {
            await ConnectAsync(AdaptationType.Standard);
        }

        /// <summary>
        /// Disconnect the <see cref="ICopter"/>
        /// </summary>
        /// <returns></returns>
        public async Task DisconnectAsync()
        {
            await _internalCopter.DisconnectAsync();

            IsConnected = _internalCopter.IsConnected;
            IsCheckingConnection = false;
            IsGuidedInVTOL = false;

            StopWorking();

            IsNewFCS = false;
            BMS.BMSVersion = BMSVersionType.V1;
            BMS.HasBmsError = false;
            BMS.ErrorsInfo.Reset();

            //彻底关闭主循环-----------------
            _ctsMainLoop?.Cancel();
        }
        #endregion

        #region ICopterActions.UnlockAsync()
        public async Task UnlockAsync()
        {
            // Each airframe type has its own unlock routine. If the copter is already unlocked, or
            // the type is none of these three, nothing happens.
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
                // Disarming is sent only while unlocked or while arming is still in progress.
                // Otherwise the call does nothing.
                if (IsUnlocked || ArmState == ArmStateType.Arming)
                {
                    if (ApType == ApType.HELI)
                    {
                        //do some fix - bug? heli will lock automatically?
                        await SetChannelsAsyncInner(null, null, null, null, null, null, null, 1100).ConfigureAwait(false);
                        await Task.Delay(50).ConfigureAwait(false);
                    }

                    await _internalCopter.DoARMAsync(false).ConfigureAwait(false);
                }
            }
        }
        #endregion

        #region ICopterActionsSharedByCopterManager Implementation
        /// <summary>
        /// Make the <see cref="ICopter"/> follow another <see cref="IVisibleStatus"/>
        /// </summary>
        /// <param name="target"><see cref="ILocation"/> to follow</param>
        /// <param name="keepYawDiff"></param>
        /// <param name="keepFacingTarget"></param>
        /// <param name="keepAltDiff"></param>
        /// <returns></returns>
        public async Task FollowAsync(IVisibleStatus target, bool keepYawDiff, bool keepFacingTarget, bool keepAltDiff)
        {
            // Following itself would chase its own position, so that request is ignored. An active
            // emergency hover also blocks following.
            if (target == this || IsEmergencyHoverActive)
            {
                return;
            }

            _followTarget = target;//记录目标
            // The target is cast to ILocation. A target that does not implement it throws here,
            // before any follow state has been changed.
            _followTargetOriginalAlt = ((ILocation)target).Altitude;
            _followKeepYawDiff = keepYawDiff;
            _followKeepFacingTarget = keepFacingTarget;
            _followKeepAltDiff = keepAltDiff;

            // The desired state is set before the follow message is sent. If sending fails, the
            // state still reads Following.
            DesiredState = CopterState.Following;

            await SendFollowMessageAsync().ConfigureAwait(false);
        }
        #endregion

        #region Interfaces - ICopter - Retrieve information directly from the copter
        //copter's params
        /// <summary>
        /// 获取 copter 数据
        /// </summary>
        public async Task GetCopterDataAsync()
        {
            await _internalCopter.GetCopterDataAsync();
        }
        /// <summary>
        /// 停止获取 copter 数据
        /// </summary>
        public async Task StopAllCopterDataAsync()
        {
            await _internalCopter.StopAllCopterDataAsync();
        }

        /// <summary>
        /// 设置request message的频率
        /// </summary>
        /// <param name="datastreamid"></param>
        /// <param name="rate">消息速率hz</param>
        /// <returns></returns>
        public async Task RequestSpecialDataAsync(byte datastreamid, byte rate)
        {
            await _internalCopter.RequestSpecialDataAsync(datastreamid, rate);
        }

        /// <summary>
        /// 获取飞控参数
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <returns></returns>
        public async Task<float> GetParamAsync(string paramName, int millisecondsTimeout)
        {
            return await _internalCopter.GetParamAsync(paramName, millisecondsTimeout).ConfigureAwait(false);
        }
        #endregion

        #region Interfaces - ISpecialCommand

        #region 直升机开关

        public async Task StgPowerCtrlAsync(byte param5, byte param6, byte param7)
        {
            // Below BMS version V3 the power command is never sent and the call finishes silently.
            // DisconnectAsync resets the version to V1, so this stays disabled until it is raised
            // again.
            if (BMS.BMSVersion >= BMSVersionType.V3)
            {
                var param = _HeliPowerParams;

                await _internalCopter.DoCommandAsync(MAV_CMD.STG_POWER_CTRL, param[0], param[1], param[2], param[3], param5, param6, param7);
            }
        }

        /// <summary>
        /// Only the first four entries are sent, as the first four command parameters, in this
        /// order: stg_mode, bms_hi, bms_lo, swich_smartbattery. The caller supplies the last three.
        /// The array is public and writable, so changing an element changes every later power
        /// command.
        /// </summary>
        static public readonly float[] _HeliPowerParams = new float[] { 1, 67, 2, 0 };//int8_t stg_mode;int8_t bms_hi;int8_t bms_lo;int8_t swich_smartbattery;

        #endregion

        #region  高速模式 - 聚合¹-动能模式
        public async Task StgHbuSwitchAsync()
        {
            // The high-speed switch is sent only for EH216 and EH216S. Other types return without
            // error.
            if (_internalCopter != null && (CopterType == PrireRaCopterType.EH216 || CopterType == PrireRaCopterType.EH216S))
            {
                await _internalCopter.DoCommandAsync(MAV_CMD.STG_HBU_SWITCH, 1, 0, 0, 0, 0, 0, 0);
            }
        }
        #endregion
        #endregion
    }
}
