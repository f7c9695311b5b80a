/*
 * Handles mode changes, the copter ID, syncing the desired RC channels, a timer loop for flight
 * time, and two follow loops that keep the copter at a set offset from a moving target. Both
 * follow loops run every 50 ms. Each pass works out a point from the target's position, heading
 * and altitude, and sends a fly-to command only when that point has moved far enough. It can also
 * aim the yaw and the gimbal channel at the target. The loops share the _follow* settings and
 * _followLastDestination.
 */
using System;
using System.Threading.Tasks;
using PrireRa.Geography;
using PrireRa.WirelessService;
using PrireRa.Apps;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart : EHObservableObject, ILocation, ILocation2D
    {
        /// <summary>
        /// 切换飞行模式
        /// <para>（指令执行结果请通过#ICopterStatus.Mode #ICopterStatus.DesiredMode或订阅#ModeChanged事件获得）</para>
        /// </summary>
        /// <param name="mode">飞行模式</param>
        /// <param name="millisecondsTimeout">超时毫秒数</param>
        /// <returns></returns>
        public async Task<bool> SetModeAsync(FlightMode mode, int millisecondsTimeout = 1000)
        {
            // 如果MODE设置为悬停等模式，那么立即退出紧急悬停状态。
            if (mode == FlightMode.PositionHold ||
                mode == FlightMode.AltitudeHold ||
                mode == FlightMode.TakeoffToLand ||
                mode == FlightMode.FlightActionCountdown ||
                mode == FlightMode.AutoTakeoff)
            {
                // These hold and takeoff modes first end emergency hover, so the check below only
                // blocks the other modes.
                StopEmergencyHover();
            }

            // While emergency hover is still active, any other mode is refused with false and no
            // command is sent.
            if (IsEmergencyHoverActive == true)
            {
                return false;
            }

            bool result = await SetModeCoreAsync(mode, millisecondsTimeout).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// 获取飞机标识码
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetCopterIdAsync()
        {
            // 如果不存在一个已检出的飞机标识码，那么让它自动生成一个
            if (string.IsNullOrEmpty(this._copterIdTemp))
            {
                // The ID is made once and cached, for example "GCS_" plus the 32 hex digits of a
                // GUID with its dashes removed. Later calls return the same value, and the method
                // completes without awaiting anything.
                this._copterIdTemp = $"GCS_{System.Guid.NewGuid().ToString().Replace("-", string.Empty)}";
            }
            string copterId = this._copterIdTemp;
            return copterId;
        }

        /// <summary>
        /// 确认复位飞控
        /// </summary>
        public virtual async Task SendResetFlightController()
        {
        }

        public async Task SetChannelsIfChanged()
        {
            // For the FenXiRTH autopilot type, channel syncing is skipped entirely.
            if (this.ApType == ApType.FenXiRTH)
            {
                return;
            }

            // A null desired channel means no request for that channel. A mismatch on any one
            // channel triggers a single SetChannelsAsync call.
            if ((this.DesiredChannel1 != null &&
                 this.Channel1 != this.DesiredChannel1) ||
                (this.DesiredChannel2 != null &&
                 this.Channel2 != this.DesiredChannel2) ||
                (this.DesiredChannel3 != null &&
                 this.Channel3 != this.DesiredChannel3) ||
                (this.DesiredChannel4 != null &&
                 this.Channel4 != this.DesiredChannel4) ||
                (this.DesiredChannel5 != null &&
                 this.Channel5 != this.DesiredChannel5) ||
                (this.DesiredChannel6 != null &&
                 this.Channel6 != this.DesiredChannel6) ||
                (this.DesiredChannel7 != null &&
                 this.Channel7 != this.DesiredChannel7) ||
                (this.DesiredChannel8 != null &&
                 this.Channel8 != this.DesiredChannel8))
            {
                await SetChannelsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 紧急跟随任务ID
        /// </summary>
        private int _followActionId;

        /// <summary>
        /// 定时更新飞行时长
        /// </summary>
        /// <returns></returns>
        private async Task UpdateFlightTimeSpanAsyncCore()
        {
            try
            {
                // The loop runs until _isActive turns false. Cancelling _workingCts during the
                // delay throws TaskCanceledException, which is caught, so the loop ends quietly.
                while (_isActive)
                {
                    this.UpdateFlightTimeSpanIfNeeded();
                    await Task.Delay(CopterImplSharedPart._intervalToUpdateFlightTimeSpan, this._workingCts.Token);
                }
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// 执行跟随
        /// </summary>
        /// <returns></returns>
        private async Task FollowAsyncCore()
        {
            // The loop below continues until _shouldFollow is cleared or the connection drops.
            this.State = CopterState.Follow;
            this._shouldFollow = true;
            while (this.IsConnected && this._shouldFollow)
            {
                // The bearing from the target can turn with the target's heading. For example, an
                // offset of 90, an original yaw of 30 and a current yaw of 50 give 90 - 30 + 50 =
                // 110, normalized.
                var destination = this._followTarget.CalcLatLngSomeMetersAway2D(this._followKeepYawDifference
                    ? GeographyUtils.NormalizeDirection(this._followSelfDirectionFromTarget - this._followTargetOriginalYaw + GeographyUtils.NormalizeDirection(this._followTarget.Yaw))
                    : this._followSelfDirectionFromTarget, this._followDistance);

                // The altitude either keeps the stored height difference above the target or holds
                // the copter's own current altitude.
                var altitude = this._followKeep3DRelativeLocations
                    ? this._followTarget.Altitude + this._followAltDifference
                    : this.Altitude;

                var locationDestination = new EHLocation(destination.Latitude, destination.Longitude, altitude);

                // A fly-to is re-sent only when the new point is at least 1.5 from the last point
                // sent. Without this, a command would go out every 50 ms.
                if (this._followLastDestination == null ||
                    this._followLastDestination.CalcDistance(locationDestination) >= 1.5d)
                {
                    await this.FlyToCoreAsync(destination.Latitude, destination.Longitude, altitude).ConfigureAwait(false);
                    // The point is recorded only after the fly-to call returns, so it always
                    // reflects the last command sent.
                    this._followLastDestination = locationDestination;
                }

                if (this._followKeepFacingTarget == true)
                {
                    // 执行转到面向目标
                    var desiredYaw = (float)GeographyUtils.RadToDeg(this.CalcDirection2D(this._followTarget));
                    // The desired yaw is the bearing from the copter to the target, converted from
                    // radians to degrees.
                    this.SetFieldAndRaisePropertyChanged(ref this._DesiredYaw, desiredYaw, nameof(DesiredYaw));

                    // 根据与目标的水平距离与高度差计算云台俯仰角
                    double horizentalDistancesFromTarget = this._followTarget.CalcDistance2D(this);
                    double desirePitchAngleRad = Math.Atan2((this.Altitude - this._followTarget.Altitude), horizentalDistancesFromTarget);
                    // The pitch angle maps linearly onto the channel range: 0 rad gives the trim
                    // value and 80 degrees gives the maximum. For example, a copter 40 above the
                    // target and 40 away horizontally gives 45 degrees, which is trim + (max -
                    // trim) * 45 / 80.
                    ushort gimbolPitch = (ushort)(((ChannelMaxValue - ChannelTrimValue) * desirePitchAngleRad / GeographyUtils.DegToRad(80f)) + ChannelTrimValue);
                    this.SetFieldAndRaisePropertyChanged(ref this._DesiredChannel7, gimbolPitch, nameof(DesiredChannel7));
                }

                // The 50 ms pause gives roughly 20 passes per second.
                await Task.Delay(50).ConfigureAwait(false);
            }

            // On disconnect the flag is cleared, so other code sees that following has ended.
            if (!this.IsConnected)
            {
                this._shouldFollow = false;
            }
        }

        /// <summary>
        /// 执行逆视跟随
        /// </summary>
        /// <returns></returns>
        private async Task BackCamFollowAsyncCore()
        {
            // Each call takes a new action ID. An older loop stops once its ID is no longer the
            // current one, so starting again replaces the running loop.
            var actionId = ++this._followActionId;
            {
                // Setting DesiredState here matters because changing it elsewhere ends the loop
                // below.
                this.State = this.DesiredState = CopterState.BackCamFollow;
            }

            // Unlike the plain follow, this loop also stops once the copter is no longer unlocked.
            while (this.IsUnlocked && this.IsConnected && this.DesiredState == CopterState.BackCamFollow && actionId == this._followActionId)
            {
                // The destination is computed as in FollowAsyncCore, but with the
                // _followKeepYawDiff and _followKeepAltDiff flags.
                var destination = this._followTarget.CalcLatLngSomeMetersAway2D(this._followKeepYawDiff
                    ? GeographyUtils.NormalizeDirection(this._followSelfDirectionFromTarget - this._followTargetOriginalYaw + GeographyUtils.NormalizeDirection(this._followTarget.Yaw))
                    : this._followSelfDirectionFromTarget, this._followDistance);

                var altitude = this._followKeepAltDiff
                    ? this._followTarget.Altitude + this._followAltDifference
                    : this.Altitude;

                var locDestination = new EHLocation(destination.Latitude, destination.Longitude, altitude);

                if (this._followLastDestination == null ||
                    this._followLastDestination.CalcDistance(locDestination) >= 1.5d)
                {
                    // A fly-to is re-sent only after a move of at least 1.5, matching the plain
                    // follow loop.
                    await this.FlyToCoreAsync(destination.Latitude, destination.Longitude, altitude).ConfigureAwait(false);

                    this._followLastDestination = locDestination;
                }

                if (this._followKeepFacingTarget == true)
                {
                    // 执行转到面向目标
                    var desiredYaw = (float)GeographyUtils.RadToDeg(this.CalcDirection2D(this._followTarget));
                    this.SetFieldAndRaisePropertyChanged(ref this._DesiredYaw, desiredYaw, nameof(DesiredYaw));

                    // 根据与目标的水平距离与高度差计算云台俯仰角
                    double horizentalDistancesFromTarget = this._followTarget.CalcDistance2D(this);
                    double desirePitchAngleRad = Math.Atan2((this.Altitude - this._followTarget.Altitude), horizentalDistancesFromTarget);
                    // This uses the same linear mapping as the plain follow, where 80 degrees
                    // corresponds to ChannelMaxValue.
                    ushort gimbolPitch = (ushort)(((ChannelMaxValue - ChannelTrimValue) * desirePitchAngleRad / GeographyUtils.DegToRad(80f)) + ChannelTrimValue);
                    this.SetFieldAndRaisePropertyChanged(ref this._DesiredChannel7, gimbolPitch, nameof(this.DesiredChannel7));
                }

                // The loop is paced at 50 ms, so its conditions are checked again about 20 times
                // per second.
                await Task.Delay(50).ConfigureAwait(false);
            }
        }
    }
}
