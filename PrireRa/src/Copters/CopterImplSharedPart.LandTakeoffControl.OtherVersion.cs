/*
 * Switches the vehicle into landing, return-to-launch, hover or direct channel control by picking
 * a flight mode that depends on ApType and, in the hover case, on IsNewFCS. Most paths record a
 * target state first, then await a mode change with an argument of 2000, and then bring control
 * channels 1 to 4 back to ChannelTrimValue. Landing and return-to-launch send the trim values
 * through SetChannelsAsyncInner, passing null for channels 5 to 16. Hover writes them into the
 * DesiredChannel fields with change notification. Channel control goes through SetTargets and then
 * SetChannelsAsync.
 */
using System;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart
    {
        /// <summary>
        /// 控制飞行器降落的内部异步实现。
        /// </summary>
        /// <returns>操作的任务。</returns>
        public async Task LandAsync()
        {
            // Only three cases act: a CopterN whose CopterType is Helicopter, a Rover and a
            // FixedWing. For any other ApType, or a CopterN of another CopterType, the method
            // returns without touching DesiredState or the mode.
            if (ApType == ApType.CopterN)
            {
                if (CopterType == CopterType.Helicopter)
                {
                    // 设置期望状态并设置飞行器状态
                    DesiredState = CopterState.Landing;

                    // The mode change is awaited before the channels are re-centred, so the trim
                    // values are sent only after SetModeAsync has completed.
                    await SetModeAsync(FlightMode.CopterNLand, 2000).ConfigureAwait(false);
                    // Sets sticks 1 to 4 to ChannelTrimValue and passes null for the other twelve
                    // channels. The same call appears in the Rover and FixedWing branches.
                    await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue,
                                                null, null, null, null, null, null, null, null, null, null, null, null).ConfigureAwait(false);
                }
            }
            else if (ApType == ApType.Rover)
            {
                // 设置期望状态并设置飞行器状态
                DesiredState = CopterState.Landing;

                // Rover uses the generic Land mode, while CopterN and FixedWing each have their
                // own landing mode values.
                await SetModeAsync(FlightMode.Land, 2000).ConfigureAwait(false);
                await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue,
                                            null, null, null, null, null, null, null, null, null, null, null, null).ConfigureAwait(false);
            }
            else if (ApType == ApType.FixedWing)
            {
                // 设置期望状态并设置飞行器状态
                DesiredState = CopterState.Landing;

                // Fixed-wing landing follows the same order as the other branches: the
                // FixedWingLand mode is awaited first, then channels 1 to 4 are sent at trim.
                await SetModeAsync(FlightMode.FixedWingLand, 2000).ConfigureAwait(false);
                await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue,
                                            null, null, null, null, null, null, null, null, null, null, null, null).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 控制飞行器返航的内部异步实现。
        /// </summary>
        /// <returns>操作的任务。</returns>
        public async Task ReturnToLaunchAsync()
        {
            // 设置期望状态并设置飞行器状态
            DesiredState = CopterState.Returning;

            // DesiredState has already been set to Returning before this test, so it changes even
            // for an ApType that matches none of the branches below.
            if (ApType == ApType.CopterN)
            {
                // For CopterN only the mode is changed. Unlike the Rover and FixedWing branches,
                // no trim values are sent afterwards.
                await SetModeAsync(FlightMode.CopterNReturnToLaunch, 2000).ConfigureAwait(false);
            }
            else if (ApType == ApType.Rover)
            {
                await SetModeAsync(FlightMode.ReturnToLaunch, 2000).ConfigureAwait(false);
                // Channels 1 to 4 are re-centred to trim after the return mode is set. Channels 5
                // to 16 are passed as null.
                await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue,
                                            null, null, null, null, null, null, null, null, null, null, null, null).ConfigureAwait(false);
            }
            else if (ApType == ApType.FixedWing)
            {
                await SetModeAsync(FlightMode.FixedWingReturnToLaunch, 2000).ConfigureAwait(false);
                // This is the same re-centring step as in the Rover branch, run after
                // FixedWingReturnToLaunch has been awaited.
                await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue,
                                            null, null, null, null, null, null, null, null, null, null, null, null).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// 控制飞行器起飞的内部异步实现。
        /// </summary>
        /// <returns>操作的任务。</returns>
        public async Task TakeoffAsync()
        {
        }

        /// <summary>
        /// 控制飞行器的内部异步实现。
        /// </summary>
        /// <param name="roll">横滚控制（负值是向左，正值是向右）。</param>
        /// <param name="pitch">节距控制（负值是向后，正值是向前）。</param>
        /// <param name="throttle">油门控制（负值是向下或减速，正值是向上或加速）。</param>
        /// <param name="yaw">偏航控制（负值是向左，正值是向右）。</param>
        /// <returns>操作的任务。</returns>
        public async Task ControlAsync(ushort roll, ushort pitch, ushort throttle, ushort yaw)
        {
        }

        /// <summary>
        /// 控制飞行器的内部异步实现。
        /// </summary>
        /// <param name="ch1">通道1取值。</param>
        /// <param name="ch2">通道2取值。</param>
        /// <param name="ch3">通道3取值。</param>
        /// <param name="ch4">通道4取值。</param>
        /// <param name="ch5">通道5取值。</param>
        /// <param name="ch6">通道6取值。</param>
        /// <param name="ch7">通道7取值。</param>
        /// <param name="ch8">通道8取值。</param>
        /// <param name="ch9">通道9取值。</param>
        /// <param name="ch10">通道10取值。</param>
        /// <param name="ch11">通道11取值。</param>
        /// <param name="ch12">通道12取值。</param>
        /// <param name="ch13">通道13取值。</param>
        /// <param name="ch14">通道14取值。</param>
        /// <param name="ch15">通道15取值。</param>
        /// <param name="ch16">通道16取值。</param>
        /// <returns>操作的任务。</returns>
        public async Task ControlAsync(UInt16? ch1,
                                        UInt16? ch2,
                                        UInt16? ch3,
                                        UInt16? ch4,
                                        UInt16? ch5,
                                        UInt16? ch6,
                                        UInt16? ch7,
                                        UInt16? ch8,
                                        UInt16? ch9,
                                        UInt16? ch10,
                                        UInt16? ch11,
                                        UInt16? ch12,
                                        UInt16? ch13,
                                        UInt16? ch14,
                                        UInt16? ch15,
                                        UInt16? ch16)
        {

            // Passes all sixteen nullable channel values to SetTargets, plus a trailing null
            // argument. SetChannelsAsync takes no arguments, so it can only act on these values
            // through whatever SetTargets sets. That is why SetTargets must run first.
            this.SetTargets(ch1,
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
                            ch16,
                            null);

            await this.SetChannelsAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// 控制飞行器悬停的内部异步实现。
        /// </summary>
        /// <returns>操作的任务。</returns>
        public async Task HoverAsync()
        {
            // The IsNewFCS path sets both DesiredState and State to Hover. The other path sets
            // only State, to EmergencyHover, and leaves DesiredState unchanged.
            if (IsNewFCS)
            {   // 设置期望状态并设置飞行器状态
                DesiredState = CopterState.Hover;
                State = CopterState.Hover;

                IsEmergencyHoverActive = true;

                // SetFieldAndRaisePropertyChanged assigns ChannelTrimValue to the backing field
                // and raises a change notification under the matching DesiredChannel property
                // name, for channels 1 to 4.
                SetFieldAndRaisePropertyChanged(ref this._DesiredChannel1, ChannelTrimValue, nameof(DesiredChannel1));
                SetFieldAndRaisePropertyChanged(ref this._DesiredChannel2, ChannelTrimValue, nameof(DesiredChannel2));
                SetFieldAndRaisePropertyChanged(ref this._DesiredChannel3, ChannelTrimValue, nameof(DesiredChannel3));
                SetFieldAndRaisePropertyChanged(ref this._DesiredChannel4, ChannelTrimValue, nameof(DesiredChannel4));

                // Uses SetModeCoreAsync rather than the SetModeAsync called in LandAsync and
                // ReturnToLaunchAsync.
                await SetModeCoreAsync(FlightMode.AltitudeHold, 2000).ConfigureAwait(false);
            }
            else
            {
                // 设置期望状态并设置飞行器状态
                _shouldFollow = false;
                // Clears _shouldFollow before the emergency hover starts. For an ApType outside
                // the three branches below, the state and flag changes are the only effect and no
                // mode is set.
                State = CopterState.EmergencyHover;

                IsEmergencyHoverActive = true;

                if (this.ApType == ApType.CopterN)
                {
                    // If Copter N then use stabilize mode.
                    await this.SetModeCoreAsync(FlightMode.Stabilize, 2000).ConfigureAwait(false);
                }
                else if (this.ApType == ApType.FixedWing)
                {
                    // 固定翼必须使用手动控制模式
                    SetFieldAndRaisePropertyChanged(ref this._DesiredChannel1, ChannelTrimValue, nameof(DesiredChannel1));
                    // Channels 1 to 4 are set to trim, as in the other hover branches.
                    SetFieldAndRaisePropertyChanged(ref this._DesiredChannel2, ChannelTrimValue, nameof(DesiredChannel2));
                    SetFieldAndRaisePropertyChanged(ref this._DesiredChannel3, ChannelTrimValue, nameof(DesiredChannel3));
                    SetFieldAndRaisePropertyChanged(ref this._DesiredChannel4, ChannelTrimValue, nameof(DesiredChannel4));
                    // Unlike the Rover branch, fixed-wing also drives channel 8 to ChannelMaxValue
                    // instead of trim.
                    SetFieldAndRaisePropertyChanged(ref this._DesiredChannel8, ChannelMaxValue, nameof(DesiredChannel8));

                    // The DesiredChannel fields are all written before SetMobileControlAsync is
                    // awaited, so it runs after channels 1 to 4 and channel 8 have their new
                    // values.
                    await this.SetMobileControlAsync().ConfigureAwait(false);

                    // The Fbwb mode is requested only after SetMobileControlAsync has finished.
                    await this.SetModeCoreAsync(FlightMode.Fbwb, 2000).ConfigureAwait(false);

                }
                else if (this.ApType == ApType.Rover)
                {
                    // Rover uses the same channel 1 to 4 trim writes as fixed-wing but leaves
                    // channel 8 untouched.
                    SetFieldAndRaisePropertyChanged(ref this._DesiredChannel1, ChannelTrimValue, nameof(DesiredChannel1));
                    SetFieldAndRaisePropertyChanged(ref this._DesiredChannel2, ChannelTrimValue, nameof(DesiredChannel2));
                    SetFieldAndRaisePropertyChanged(ref this._DesiredChannel3, ChannelTrimValue, nameof(DesiredChannel3));
                    SetFieldAndRaisePropertyChanged(ref this._DesiredChannel4, ChannelTrimValue, nameof(DesiredChannel4));

                    // As in the fixed-wing branch, SetMobileControlAsync is awaited after the trim
                    // writes and before the mode change.
                    await this.SetMobileControlAsync().ConfigureAwait(false);

                    // Rover ends in AltitudeHold, the same mode the IsNewFCS path requests.
                    await this.SetModeCoreAsync(FlightMode.AltitudeHold, 2000).ConfigureAwait(false);
                }
            }
        }
    }

}
