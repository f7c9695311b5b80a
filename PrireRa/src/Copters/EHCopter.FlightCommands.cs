/*
 * Builds and sends MAVLink messages that command the vehicle: version queries, DGPS correction
 * packets, mission items, yaw, gimbal, ignition, position, fence, hover and mode requests. It also
 * turns stream, heartbeat, sensor and log events from the inner copter into this object's
 * properties and events. Most outgoing messages pass through SendMessageAsync to
 * _internalCopter.SendPacketAsync, and several commands first take the one-slot running lock from
 * AutoLockRunningAsync so their sends do not interleave. Queries that expect a reply create or
 * reset a signal, send, wait on it for a timeout and read the result from its UserContext. Mode
 * changes first drive channels 1 to 4 to trim and check the values read back, which the RC stream
 * handler fills in, before resending the set-mode message until Mode matches.
 */
using PrireRa.Utility.Managers;
using PrireRa.Geography;
using PrireRa.Models;
using static PrireRa.Protocols.MAVLink;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart
    {
        #region external ISdkObject apis

        /// <summary>
        /// 版本确认
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task RequestBatteryVersion()
        {
            // Sends a version request with device 2 and returns the send task; unlike
            // RequestBootLoaderVersionAsync it does not wait for any reply.
            mavlink_device_version_t deviceVersion = new mavlink_device_version_t
            {
                device = 2,
                num_instances = 0,
                instance = 0
            };

            return this.SendMessageAsync<mavlink_device_version_t>(deviceVersion);
        }

        /// <summary>
        /// Asks for the boot loader version and waits up to milliSeconds for the reply. The signal
        /// is created on first use and reset on later calls, so a reply left over from an earlier
        /// request cannot satisfy this one. Returns null on timeout, and also when UserContext is
        /// not a boxed uint, since the as-cast then yields null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<uint?> RequestBootLoaderVersionAsync(int milliSeconds = 1000)
        {
            if (_gotBoolLoaderSignal == null)
            {
                _gotBoolLoaderSignal = new PrireRa.Utility.Managers.ManualResetEventSlimEx(false);
            }
            else
            {
                _gotBoolLoaderSignal.Reset();
            }

            var readBootVersion = new mavlink_device_version_t()
            {
                device = 1,
                num_instances = 0,
                instance = 0
            };

            // The reset comes before this send; resetting after it could wipe out a reply that
            // arrives quickly.
            await this.SendMessageAsync<mavlink_device_version_t>(readBootVersion);

            //延时读取Boot的Version
            if (this._gotBoolLoaderSignal.Wait(milliSeconds))
            {
                return this._gotBoolLoaderSignal.UserContext as uint?;
            }

            return null;
        }

        /// <summary>
        /// Splits a DGPS correction message into packets and sends them in order. For an 80-byte
        /// message, start takes 0, 35 and 70, giving packets of 35, 35 and 10 bytes; the last one's
        /// data is its 10 bytes, three marker bytes and 97 zeros, 110 in all. An empty message
        /// sends nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task SendDGPSDataAsync(byte[] message)
        {
            // The lock is held across the whole loop, so the packets of one message are not mixed
            // with other sends that also take the running lock.
            using (await this.AutoLockRunningAsync())  //因为是发送的语句和Mavlink的处理
            {
                // The message goes out in packets of up to 35 bytes each.
                const byte DGPS_PAYLOAD_LENGTH = 35;
                var messageLength = message.Length;

                for (var start = 0; start < messageLength; start += DGPS_PAYLOAD_LENGTH)
                {
                    // Every packet but the last holds 35 bytes; the zeros after them fill the
                    // 110-byte data field.
                    var thisPacketLength = Math.Min(DGPS_PAYLOAD_LENGTH, messageLength - start);
                    // If there is more message needs to send, there is one more byte left in GPS_INJECT_DATA
                    // that is used to indicate the start of a series of messages (the first value is 0)
                    // and the end of a series of messages (the first value is 1)
                    // Note: if there is only one message, the first byte should also be 1.
                    const int SEQ_BEGIN = 0x00;
                    const int SEQ_END = 0x01;

                    // The first packet gets SEQ_BEGIN and every later packet gets SEQ_END.
                    var headerValue = (start == 0) ? SEQ_BEGIN : SEQ_END;
                    var seqToken = headerValue << 25; //VS will show 0

                    // Data is copied from message[start] onward, followed by 'B', 'S', 'K' and
                    // zero padding; 110 - thisPacketLength - 3 never goes negative because
                    // thisPacketLength is at most 35.
                    await this.SendMessageAsync(
                            new mavlink_gps_inject_data_t
                            {
                                len = (byte)((thisPacketLength + 4) | seqToken + 32), //there are 4-bytes values in payload, and header is 3-bytes
                                data = Enumerable.Range(start, thisPacketLength).Select(index => message[index]).Concat(new[] { (byte)'B', (byte)'S', (byte)'K' }).Concat(Enumerable.Repeat((byte)0, 110 - thisPacketLength - 3)).ToArray(),
                            }
                    );

                }
            }
        }

        /// <summary>
        /// Sends two mission items, seq 0 and then seq 1, each awaited before the next; no running
        /// lock is taken, so other sends may fall between them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task StartFromGroundMissionAsync()
        {
            var droneReportItem = new mavlink_mission_item_t
            {
                seq = 0,
                frame = 0x05,
                command = 218,
                current = 2,
                param1 = 11,
                param2 = 1,
            };
            await this.SendMessageAsync(droneReportItem);

            var droneParamItem = new mavlink_mission_item_t
            {
                seq = 1,
                frame = 0x05,
                command = 219,
                current = 3,
            };
            await this.SendMessageAsync(droneParamItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ResetCopter()
        {
            this.SendMessageAsync(new mavlink_request_command_t { command = 0x1c });
        }

        /// <summary>
        /// True only when state1 has all 32 bits set, state2 equals 0x7FF exactly (the low eleven
        /// bits set and none above), and CanTakeOff is true. Because both state checks are equality
        /// tests, one extra or missing bit in either gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsGreenLightAlwaysOn()
        {

            return this._prireraStream2.state1 == 0xFFFFFFFF
                && this._prireraStream2.state2 == 0x7FF
                && this.CanTakeOff == true;
        }

        /// <summary>
        /// Sends a yaw target under the running lock; total_time and mode are fixed, so callers
        /// choose only the yaw value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task ControlYawAsync(float yaw)
        {
            using (await this.AutoLockRunningAsync())
            {
                var msg = new mavlink_prirera_yaw_control_t { yaw = yaw, total_time = 20000, mode = 0 };
                await this.SendMessageAsync(msg);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetMissionIndexAsync(ushort index)
        {
            this.SendMessageAsync(new mavlink_mission_set_current_t { seq = index, target_component = 190, target_system = 1 });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetGimbalAutoForFixedWing(Mission mission)
        {
            using (await this.AutoLockRunningAsync())
            {
                await this.SendMessageAsync(
                       new mavlink_cmd_set_gimbal_t
                       {
                           mode = 3,
                           point_yaw = 0,
                       });
            }
        }

        /// <summary>
        /// Addressed to system 1, component 1 rather than to _internalCopter's own sysid and
        /// compid, which SendFollowMessageAsync uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task IgniteAsync()
        {
            await this.SendMessageAsync(
                   new mavlink_command_long_t
                   {
                       command = (byte)MavCmd.MAV_CMD_EH_MOTOR_IGNITOR,
                       param1 = 1,
                       target_system = 1,
                       target_component = 1
                   }
               );
        }

        /// <summary>
        /// Same shape as IgniteAsync but with the climb-up command; neither method takes the
        /// running lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task LaunchAsync()
        {
            await this.SendMessageAsync(
                   new mavlink_command_long_t
                   {
                       command = (byte)MavCmd.MAV_CMD_EH_MOTOR_CLIMB_UP,
                       param1 = 1,
                       target_system = 1,
                       target_component = 1
                   }
               );
        }

        /// <summary>
        /// bAuto maps to ctrl_aut 1 or 0 and step goes out as its byte value;
        /// InterruptIgniteOrLaunchAsync sends the same message as a call with bAuto true and
        /// IgnitionSteps.Interrupt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task DoManualIgnitionStepAsync(bool bAuto, IgnitionSteps step)
        {
            await this.SendMessageAsync(
                new mavlink_manual_ignition_t
                {
                    mode = (byte)step,
                    ctrl_aut = bAuto ? (byte)1 : (byte)0
                });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task InterruptIgniteOrLaunchAsync()
        {
            await this.SendMessageAsync(
                new mavlink_manual_ignition_t
                {
                    ctrl_aut = 1,
                    mode = (byte)IgnitionSteps.Interrupt
                }
                );
        }


        /// <summary>
        /// 固定翼：飞向指定地点并自动飞往盘旋准备点定点盘旋，可单次和多次执行
        /// </summary>
        /// <param name="lat">纬度</param>
        /// <param name="lng">经度</param>
        /// <param name="alt">高度</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task FlyToAndQLoiter(double lat, double lng, float alt)
        {
            // Coordinates are scaled to integers: a latitude of 31.2345678 becomes 312345678 and
            // an altitude of 12.5 becomes 1250, and the int casts drop any remaining fraction
            // toward zero. It differs from FlyToCoreAsync only in setting type 0x03 and taking the
            // running lock.
            using (await AutoLockRunningAsync())
            {
                await SendMessageAsync(new mavlink_change_position_t
                {
                    lat = (int)(lat * 1e7),
                    lng = (int)(lng * 1e7),
                    alt = (int)(alt * 100),
                    type = 0x03
                });
            }
        }

        /// <summary>
        /// Requests the home position and returns it as a Mission, or null when there is no inner
        /// copter, when no reply comes within millSeconds, or when UserContext is not a Mission.
        /// The signal is reset before the command goes out, so an old reply is not read as the new
        /// one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Mission> GetHomePositionAsync(int millSeconds = 2000)
        {
            if (this._internalCopter != null)
            {
                if (this._signalGetHomePosition == null)
                {
                    this._signalGetHomePosition = new ManualResetEventSlimEx(false);
                }
                else
                {
                    this._signalGetHomePosition.Reset();
                }

                await this._internalCopter.DoCommandAsync(
                    MAV_CMD.GET_HOME_POSITION,
                    (float)0, (float)0, (float)0, (float)0,
                    0, 0, 0)
                           .ConfigureAwait(false);

                var ret = false;
                // The wait runs inside Task.Run, so the caller's thread is not held while waiting;
                // ret is written by the lambda before the awaited task completes, so the read
                // below sees it.
                await Task
                    .Run(() =>
                    {
                        ret = this._signalGetHomePosition.Wait(millSeconds);
                        return ret;
                    });

                if (ret)
                {
                    return this._signalGetHomePosition.UserContext as Mission;
                }
            }
            return null;
        }

        /// <summary>
        /// Acts only when ApType is ArduPilot and an inner copter exists; in any other case it
        /// returns false without sending anything. Latitude and longitude are narrowed to float for
        /// the command.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> SetHomePositionAsync(double latitude, double longitude, float altitude, int millSeconds = 2000)
        {
            if (this.ApType == ApType.ArduPilot && this._internalCopter != null)
            {
                if (this._signalSetHomePosition == null)
                {
                    this._signalSetHomePosition = new ManualResetEventSlimEx(false);
                }
                else
                {
                    this._signalSetHomePosition.Reset();
                }

                await this._internalCopter.DoCommandAsync(
                    MAV_CMD.DO_SET_HOME,
                    0, 0, 0, 0,
                    (float)latitude,
                    (float)longitude,
                    (float)altitude);

                var ret = false;
                await Task
                    .Run(() =>
                    {
                        ret = this._signalSetHomePosition.Wait(millSeconds);
                        return ret;
                    });

                if (ret)
                {
                    // UserContext is expected to hold a boxed MAV_RESULT here; only ACCEPTED gives
                    // true, so any other result ends as false, just as a timeout does.
                    return ((MAV_RESULT)this._signalSetHomePosition.UserContext) == MAV_RESULT.ACCEPTED;
                }
            }
            return false;
        }

        /// <summary>
        /// Both values are cast to short, so fractions are dropped: a distance of 2.7 is sent as 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task DoMicroMovement(int direction, float distance)
        {
            using (await AutoLockRunningAsync())
            {
                var message = new mavlink_micro_move_t
                {
                    direction = (short)direction,
                    distance = (short)distance,
                };
                await SendMessageAsync(message);
            }
        }

        /// <summary>
        /// 发送围栏坐标
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SendFenceInfoAsync(byte fenceType, double lat, double lng, float alt)
        {
            // Uses the same scaling as FlyToAndQLoiter, degrees times 1e7 and altitude times 100,
            // each truncated to int, and sends under the running lock.
            using (await AutoLockRunningAsync())
            {
                await SendMessageAsync(new mavlink_online_safe_t
                {
                    fence_type = fenceType,
                    lng = (int)(lng * 1e7),
                    lat = (int)(lat * 1e7),
                    alt = (int)(alt * 100),
                });
            }
        }

        /// <summary>
        /// seq is cast to byte and keeps only its low eight bits, so a seq of 300 is sent as 44;
        /// the command enum also goes out as a byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task DoEHHoverCommandAsync(EHHoverCommand cmm, float p1, float p2, int seq)
        {
            using (await AutoLockRunningAsync())
            {
                await SendMessageAsync(new mavlink_prirera_hover_t { command = (byte)cmm, param1 = p1, param2 = p2, seq = (byte)seq });
            }
        }

        #endregion

        #region real private aips

        /// <summary>
        /// Sends the same command_long twice with a 500 ms pause between; here param2 is 4, while
        /// UnlockAsFixwingAsync repeats the pattern with 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task UnlockAsHelicopterAsync()
        {
            this.Logger?.Log("Unlocking as Helicopter...");

            await this.SendMessageAsync(new mavlink_command_long_t { confirmation = 0, target_system = 1, target_component = 1, command = 0x41, param1 = 0, param2 = 4 });
            await Task.Delay(500);
            await this.SendMessageAsync(new mavlink_command_long_t { confirmation = 0, target_system = 1, target_component = 1, command = 0x41, param1 = 0, param2 = 4 });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task UnlockAsFixwingAsync()
        {
            this.Logger?.Log("Unlocking as Fixwing...");
            await this.SendMessageAsync(new mavlink_command_long_t
            {
                confirmation = 0,
                target_system = 1,
                target_component = 1,
                command = 0x41,
                param1 = 0,
                param2 = 5,
            });

            await Task.Delay(500);

            await this.SendMessageAsync(new mavlink_command_long_t
            {
                confirmation = 0,
                target_system = 1,
                target_component = 1,
                command = 0x41,
                param1 = 0,
                param2 = 5,
            });
        }

        /// <summary>
        /// Only writes the log line; no message is sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task UnlockAsQuadCopterAsync()
        {
            this.Logger?.Log("Unlocking as QuadCopter...");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Log(string content)
        {
        }

        /// <summary>
        /// Builds a follow-me message from _followTarget and sends it straight to the inner copter,
        /// addressed to its own sysid and compid. Altitude uses the target's current altitude when
        /// _followKeepAltDiff is set, else _followTargetOriginalAlt, rounded with Math.Round's
        /// default to-even rule, so 12.5 becomes 12. Yaw is the 2D bearing from this copter to the
        /// target in degrees when facing is kept, otherwise DesiredYaw, falling back to Yaw when
        /// that is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task SendFollowMessageAsync()
        {
            var message = new mavlink_follow_me_t
            {
                lat = (int)(this._followTarget.Latitude * 1e7),
                lng = (int)(this._followTarget.Longitude * 1e7),
                alt = (short)Math.Round(this._followKeepAltDiff ? this._followTarget.Altitude : this._followTargetOriginalAlt),
                yaw = unchecked((float)
                    (this._followKeepFacingTarget
                        ? GeographyUtils.RadToDeg(
                            LocationExtensions.CalcDirection2D(
                                this,
                                this._followTarget))
                        : (this.DesiredYaw ?? this.Yaw)
                        )),

                gim_pitch = this.CalcGimbalPitch(this._followTarget),

                target_system = this._internalCopter.sysid,
                target_component = this._internalCopter.compid,
            };

            return this._internalCopter.SendPacketAsync(message);
        }


        /// <summary>
        /// Maps the look-down angle to a channel value: atan2 of height above the target over
        /// ground distance gives the angle, 90 degrees maps to ChannelMaxValue and 0 to
        /// ChannelTrimValue. With trim 1500 and max 2000, 100 m above a target 100 m away gives 45
        /// degrees and 1500 + 500 × 0.5 = 1750. A target higher than the copter gives a value below
        /// trim.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ushort CalcGimbalPitch(IVisibleStatus target)
        {
            var distance = LocationExtensions.CalcDistance2D(target, this);
            var radian = Math.Atan2(this.Altitude - target.Altitude, distance);
            return (ushort)((this.ChannelMaxValue - this.ChannelTrimValue) * radian / GeographyUtils.DegToRad(90) + this.ChannelTrimValue);
        }


        /// <summary>
        /// Sends trim on channels 1 to 4 with the rest null, waits 200 ms, then checks Channel1 to
        /// Channel4 as filled in by the RC channels stream case. The loop runs retryTimes times: 4
        /// gives passes with the counter at 3, 2, 1 and 0, and values below 1 are raised to 1 so at
        /// least one try is made. Returns true at the first pass where all four match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<bool> MakeSureToSetChannelsTo1500(int retryTimes = 4)
        {
            if (retryTimes < 1)
            {
                retryTimes = 1;
            }
            while (--retryTimes >= 0)
            {
                await SetChannelsAsync(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, null, null, null, null, null, null, null, null, null, null,
                    null, null);
                await Task.Delay(200);
                if (Channel1 == ChannelTrimValue && Channel2 == ChannelTrimValue && Channel3 == ChannelTrimValue && Channel4 == ChannelTrimValue)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Except for mode 21, channels must read back at trim before the mode request goes out; if
        /// they do not, nothing is sent and false is returned. Otherwise the message is resent
        /// until Mode matches or millisecondsTimeout runs out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override async Task<bool> SetModeCoreAsync(FlightMode mode, int millisecondsTimeout = 2000)
        {
            if (mode != (FlightMode)21 && !await this.MakeSureToSetChannelsTo1500())
            {
                return false;
            }

            var message = new mavlink_set_mode_t
            {
                target_system = this.TargetSystem,
                base_mode = 1,
                custom_mode = (uint)mode
            };

            this.Logger?.Log($"切换到{mode}模式……");

            return await WaitForModeAsync(mode, message, token => this.SendMessageAsync(message), millisecondsTimeout: millisecondsTimeout);
        }

        /// <summary>
        /// Unlike FlyToAndQLoiter it takes no running lock and leaves type at its default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override async Task FlyToCoreAsync(double lat, double lng, float alt)
        {
            await SendMessageAsync(new mavlink_change_position_t
            {
                lat = (int)(lat * 1e7),
                lng = (int)(lng * 1e7),
                alt = (int)(alt * 100),
            });
        }

        /// <summary>
        /// With no avatar source nothing is sent and a completed task is returned. In
        /// attitude-deflection mode channels 1 to 3 go out at trim with mode 3; in any other mode
        /// the source channels pass through and mode is the enum's numeric value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task SendAvatarMessageAsync()
        {
            if (this.AvatarSource == null)
            {
                return TaskUtils.CompletedTask;
            }

            var message = new mavlink_avatar_t
            {
                chan1_raw = this.AvatarSource.AvatarMode == AvatarMode.AttitudeDeflection ? this.ChannelTrimValue : this.AvatarSource.Channel1,
                chan2_raw = this.AvatarSource.AvatarMode == AvatarMode.AttitudeDeflection ? this.ChannelTrimValue : this.AvatarSource.Channel2,
                chan3_raw = this.AvatarSource.AvatarMode == AvatarMode.AttitudeDeflection ? this.ChannelTrimValue : this.AvatarSource.Channel3,
                yaw = this.AvatarSource.Yaw,
                /*this would be used to work on shooting fixed on a target. */
                mode = (byte)(this.AvatarSource.AvatarMode == AvatarMode.AttitudeDeflection ? 3 : (int)this.AvatarSource.AvatarMode),
            };
            return this.SendMessageAsync(message);
        }

        /// <summary>
        /// Routes the message to the inner copter's SendPacketAsync; with _internalCopter null this
        /// throws NullReferenceException, and of the methods here only the two home-position
        /// methods check it first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task SendMessageAsync<TMessage>(TMessage message)
        {
            return this._internalCopter.SendPacketAsync(message);
        }

        /// <summary>
        /// One slot, so at most one holder at a time. SemaphoreSlim is not reentrant: a method that
        /// holds it and calls another method taking it will wait forever.
        /// </summary>
        private readonly SemaphoreSlim _runningLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Takes the running lock, so locked sends do not interleave; disposing the result
        /// releases it.
        /// </summary>
        private async Task<IDisposable> AutoLockRunningAsync()
        {
            await _runningLock.WaitAsync().ConfigureAwait(false);
            return new RunningLockReleaser(_runningLock);
        }

        /// <summary>
        /// Interlocked.Exchange clears the field before Release, so a second Dispose finds null and
        /// releases nothing; the slot is freed exactly once per acquire.
        /// </summary>
        private sealed class RunningLockReleaser : IDisposable
        {
            private SemaphoreSlim _semaphore;

            public RunningLockReleaser(SemaphoreSlim semaphore) => _semaphore = semaphore;

            public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
        }

        /// <summary>
        /// Sends through send every 200 ms until Mode reads mode; false once millisecondsTimeout
        /// passes first.
        /// </summary>
        private async Task<bool> WaitForModeAsync(FlightMode mode, mavlink_set_mode_t message, Func<CancellationToken, Task> send, int millisecondsTimeout)
        {
            // The token source cancels after millisecondsTimeout, and the cancelled delay throws
            // TaskCanceledException, which is caught so that the final Mode check decides the
            // result. If Mode already matches, nothing is sent and true is returned.
            using (var cts = new CancellationTokenSource(millisecondsTimeout))
            {
                try
                {
                    while (Mode != mode)
                    {
                        await send(cts.Token).ConfigureAwait(false);
                        await Task.Delay(200, cts.Token).ConfigureAwait(false);
                    }
                }
                catch (TaskCanceledException) { }
            }
            return Mode == mode;
        }

        /// <summary>
        /// Waits up to millisecondsTimeout for a battery reading that allows take-off: a voltage
        /// has been reported and neither low-battery flag is set.
        /// </summary>
        private async Task<bool> WaitPreTakeOffVoltageAsync(int millisecondsTimeout = 2000)
        {
            // Polls every 100 ms and returns true at once if a positive voltage is already
            // reported and neither low-battery flag is set; with the 2000 ms default that allows
            // roughly twenty checks before false.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (PowerBattery.Voltage <= 0 || LowBatteryLand || LowBatteryReturn)
            {
                if (watch.ElapsedMilliseconds >= millisecondsTimeout)
                {
                    return false;
                }
                await Task.Delay(100).ConfigureAwait(false);
            }
            return true;
        }

        /// <summary>
        /// Sends one set-mode message and returns; unlike SetModeCoreAsync it neither centres
        /// channels nor waits for Mode to change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Task SendSetModeMessageAsync(FlightMode mode)
        {
            var message = new mavlink_set_mode_t
            {
                target_system = (byte)this.TargetSystem,
                base_mode = 1,
                custom_mode = (uint)mode
            };
            this.Logger?.Log($"Send message to change mode to {mode}…");
            return this.SendMessageAsync(message);
        }


        /// <summary>
        /// The take-off command is sent only after the battery check passes; on a timeout the
        /// method returns with nothing sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task SendTakeOffMessageAsync()
        {
            var result = await this.WaitPreTakeOffVoltageAsync();
            if (result)
            {
                await this.SendMessageAsync(new mavlink_command_long_t { confirmation = 0, target_system = 1, target_component = 1, command = 0x16, param1 = 0, param2 = 0, param3 = 0, param4 = 0, param5 = 0, param6 = 0, param7 = 50, });
            }
        }

        /// <summary>
        /// Marks only the first GPS as installed and every other as not installed; an empty list is
        /// left unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReinitSensorInstalledState()
        {
            for (var index = 0; index < base.GPSs.Count; index++)
            {
                base.GPSs[index].IsInstalled = (index == 0);
            }
        }



        /// <summary>
        /// Packs the ASCII bytes of copterIdRequest into six floats, four bytes each; a null string
        /// is treated as empty and gives six zeros. The buffer is zero-padded to a multiple of
        /// four, so "ABCDE" is 5 bytes padded to 8, filling two floats and leaving four at zero. At
        /// most 24 bytes are used and the rest are dropped; Encoding.ASCII turns non-ASCII
        /// characters into '?'.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetRequestIdToFloatArray(string copterIdRequest, out float[] floatArray)
        {
            floatArray = new float[6];
            byte[] buffer = Encoding.ASCII.GetBytes(copterIdRequest ?? string.Empty);

            if (buffer.Length % 4 != 0)
            {
                Array.Resize(ref buffer, (buffer.Length / 4 + 1) * 4);
            }

            for (int index = 0; index < floatArray.Length && index * 4 < buffer.Length; index++)
            {
                floatArray[index] = BitConverter.ToSingle(buffer, index * 4);
            }
        }

        /// <summary>
        /// Only IsUnlocked turning true on a fixed-wing vehicle starts the unlock sequence; every
        /// other property, and IsUnlocked turning false, is ignored. As async void, exceptions from
        /// the unlock sends are not returned to whoever raised the event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override async void Copter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IsUnlocked):
                    if (IsUnlocked)
                    {
                        if (ApType == ApType.FixedWing)
                        {
                            await UnlockAsFixwingAsync();
                        }
                    }
                    return;
                default: return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalCopter_ConnectionBroken(object sender, EventArgs e)
        {
            IsConnected = _internalCopter.IsConnected;
        }

        /// <summary>
        /// StatusText is set before _gotLogData fires, so handlers of that event read the new text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalCopter_GetLogDataEvent(string log)
        {
            StatusText = log;
            _gotLogData?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies the fields for one received stream type from the inner copter into this object's
        /// properties and raises the matching events; stream types with no case are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalCopter_ReceiveDataStreamEvent(object sender, byte StreamType)
        {
            switch (StreamType)
            {
                case (byte)mavlink_gps_raw_int_t.MAVLINK_MSG_ID:
                    Latitude = _internalCopter.lat;
                    Longitude = _internalCopter.lng;
                    // Latitude and Longitude are copied even with no GPS entry; the fix details
                    // need GPSs[0], and the accuracy check and location events run only while that
                    // GPS is in use, with flight data updated only when the fix is judged
                    // accurate.
                    if (GPSs.Count < 1)
                        break;
                    var gps = GPSs[0];
                    if (gps == null)
                        break;
                    gps.SatCount = _internalCopter.satcount;
                    gps.GpsFixType = GpsFixTypeRelatedExtensions.ToGpsFixType(_internalCopter.gpsstatus);
                    gps.GpsHdop = _internalCopter.gpshdop;
                    gps.Elevation = _internalCopter.gpsalt;
                    if (!gps.IsInUsed)
                        break;
                    IsGpsAccurate = MakeStateIfGPSAccurate(gps);
                    if (IsGpsAccurate)
                        UpdateFlightDataIfNeeded();
                    RaiseLocationChangedIfNeeded();
                    this.RaiseDataStreamReceived(CopterImplSharedPart.PDataStreamType.GPS_RAW_INT);
                    break;

                // For stream type 30 the handler copies roll, pitch, yaw and boot time, then
                // raises the attitude event.
                case (byte)30:
                    Roll = _internalCopter.roll;
                    Pitch = _internalCopter.pitch;
                    Yaw = _internalCopter.yaw;
                    TimebootMs = _internalCopter.timebootms;
                    RaiseAttitudeChanged();
                    break;
                case (byte)mavlink_rc_channels_raw_t.MAVLINK_MSG_ID:
                    Channel1 = _internalCopter.ch1in;
                    Channel2 = _internalCopter.ch2in;
                    Channel3 = _internalCopter.ch3in;
                    Channel4 = _internalCopter.ch4in;
                    Channel5 = _internalCopter.ch5in;
                    Channel6 = _internalCopter.ch6in;
                    Channel7 = _internalCopter.ch7in;
                    Channel8 = _internalCopter.ch8in;
                    this.RaiseDataStreamReceived(CopterImplSharedPart.PDataStreamType.RC_CHANNELS_RAW);
                    break;
                case mavlink_vfr_hud_t.MAVLINK_MSG_ID:
                    Heading = _internalCopter.heading;

                    // Fixed-wing altitude comes from the global position case instead, so this
                    // case leaves it alone for that type.
                    if (ApType != ApType.FixedWing)
                        Altitude = _internalCopter.alt;
                    AirSpeed = _internalCopter.airspeed;
                    GroundSpeed = _internalCopter.groundspeed;
                    ClimbSpeed = _internalCopter.climbspeed;
                    FlightDistance2D = _internalCopter.FlightDistance2D;
                    RaiseAltitudeChangedIfNeeded();
                    break;

                case mavlink_global_position_int_t.MAVLINK_MSG_ID:
                    if (ApType == ApType.FixedWing)
                        Altitude = _internalCopter.relalt / 1000.0f;
                    break;
                case mavlink_nav_controller_output_t.MAVLINK_MSG_ID:
                    NavBearing = _internalCopter.nav_bearing;
                    // TargetAlt is a half-and-half blend of its old value and the rounded sum of
                    // Altitude and alt_error: old 100, Altitude 95.3 and error 10 give
                    // round(105.3) = 105 and a new value of 102.5.
                    TargetAlt = TargetAlt * 0.5f + (float)Math.Round(Altitude + _internalCopter.alt_error, 0) * 0.5f;
                    break;

                case mavlink_radio_t.MAVLINK_MSG_ID:
                    RemRssi = _internalCopter.remrssi;
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual async void InternalCopter_ReceiveHeartBeatEvent(object sender, uint iError, ulong iCount)
        {
            this.ReadSystemStatusCore(iCount);
        }

        /// <summary>
        /// All six magnetometer and accelerometer axes are copied before the event is raised, so
        /// its handlers see the full new set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InternalCopter_ReceiveSensorEvent(object sender)
        {
            MagX = _internalCopter.mx;
            MagY = _internalCopter.my;
            MagZ = _internalCopter.mz;
            AccX = _internalCopter.ax;
            AccY = _internalCopter.ay;
            AccZ = _internalCopter.az;
            RaiseSensorDataReceived(EventArgs.Empty);
        }

        #endregion
    }
}
