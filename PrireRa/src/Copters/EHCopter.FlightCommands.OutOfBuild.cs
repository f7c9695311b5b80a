// Members of EHCopter.FlightCommands.cs that stay out of the build: they call helpers of another product
// version that exist nowhere in this code (MovingMission, FlyingTargetMission, FollowTarget,
// Pause/ContinueGuidedInternalAsync, CreateTokenSor, Write/ReadMissionCoreAsync, MissionType,
// ReturnExCoreAsync, OnlineControlCommand, AreSensors/LocationsHealthy, DoPromptOnce,
// LanguageKeys). Nothing in the program calls them; the base class's virtual members stand in
// for the overrides.
using PrireRa.Geography;
using static PrireRa.Protocols.MAVLink;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class EHCopter
    {
        /// <summary>
        /// Copies MovingMission into a local, clears the field, and pauses guided flight. If there
        /// was a mission, it is then re-issued: FlyToCoreAsync to its latitude, longitude and
        /// altitude when no follow target is set, otherwise FollowTarget on that target with true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task PauseGuidedAsync()
        {
            var mission = this.MovingMission;
            // The field is cleared before the first await, so the branches below act only on the
            // local copy.
            this.MovingMission = null;

            await this.PauseGuidedInternalAsync();

            if (mission != null)
            {
                var followTarget = this._followTarget;
                if (followTarget == null)
                {
                    await this.FlyToCoreAsync(mission.Latitude, mission.Longitude, mission.Altitude);
                }
                else
                {
                    this.FollowTarget(followTarget, true);
                }
            }
        }

        /// <summary>
        /// Clears MovingMission and continues guided flight. Afterwards only a FlyingTargetMission
        /// is re-issued, through FlyToAsync with its target and altitude; any other mission kind
        /// stays cleared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task ContinueGuidedAsync()
        {
            var holdingPositionMission = this.MovingMission;
            this.MovingMission = null;

            await this.ContinueGuidedInternalAsync();

            if (holdingPositionMission != null)
            {
                var flyingTarget = holdingPositionMission as FlyingTargetMission;
                if (flyingTarget != null)
                {
                    await this.FlyToAsync(flyingTarget.Target, flyingTarget.Altitude);
                }
            }
        }

        /// <summary>
        /// Writes the rally points and, while the result's first item is false, resends them all.
        /// At most four writes go out in total, and a null result from any write returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> WriteRallyPointsAsync(List<IMission> locations)
        {
            // One token source from CreateTokenSor covers the first write and every resend.
            var cancellationTokenSource = this.CreateTokenSor();

            var packetResult = await this.WriteMissionCoreAsync(MissionType.RallyPoint, locations, cancellationTokenSource.Token);
            if (packetResult == null)
            {
                return false;
            }

            for (var tryCount = 1; ; ++tryCount)
            {
                if (tryCount > 3)
                {
                    return false;
                }
                else if (packetResult.Item1)
                {
                    return true;
                }
                else
                {
                    //resend all
                    packetResult = await this.WriteMissionCoreAsync(MissionType.RallyPoint, locations, cancellationTokenSource.Token);
                    if (packetResult == null)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the rally points with a token source that CreateTokenSor makes from the caller's
        /// token, and returns the read's success flag and list as a new tuple.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Tuple<bool, List<IMission>>> ReadRallyPointsAsync(CancellationToken token = default(CancellationToken))
        {
            var cancellationTokenSource = this.CreateTokenSor(token);

            var packetResult = await this.ReadMissionCoreAsync(MissionType.RallyPoint, cancellationTokenSource.Token);
            return Tuple.Create(packetResult.Item1, packetResult.Item2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task ReturnExAsync(RtlType type)
        {
            // The return variant comes from type, and every call passes RadomeDeploy as the online
            // control command.
            await this.ReturnExCoreAsync(type, OnlineControlCommand.RadomeDeploy);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task ForceToLandAsync()
        {
            // The running lock is held for the send and released when the using block ends, so
            // this message does not interleave with other sends that take the same lock.
            using (await AutoLockRunningAsync())
            {
                await SendMessageAsync(new mavlink_prirera_control_t { command = (byte)OnlineControlCommand.LandingCommand, param_1 = 1 });
            }
        }

        /// <summary>
        /// Does nothing unless both AreSensorsHealthy and AreLocationsHealthy are not false. The
        /// id's length picks the command: 32 or more characters send COPTER_ID_READ (33), and
        /// anything shorter sends 0x11. Both carry each character's code as a float in ext1; for
        /// example "AB" gives command 0x11 with ext1 {65, 66}.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SendCopterIDRequest(string requestCopterID)
        {
            //保证消息处理的前置条件，只能在这里判断，别处判断需要再次核查
            if (this.AreSensorsHealthy == false)
            {
                return;
            }

            if (this.AreLocationsHealthy == false)
            {
                return;
            }

            //按照协议，通过大于31字节的信息可以确认，飞控刚开机，否则消息长度最大31个字节
            const int COPTER_ID_REQUEST_COMMAND_LENGTH_AFTER_BOOTING = 32, COPTER_ID_READ = 33;
            bool willRead = requestCopterID.Length <= 31;

            // The float array is built and the message sent while the running lock is held.
            using (await AutoLockRunningAsync())
            {
                float[] floatArray = null;

                if (requestCopterID.Length >= COPTER_ID_REQUEST_COMMAND_LENGTH_AFTER_BOOTING)
                {
                    var tempArray = requestCopterID.ToCharArray();
                    floatArray = tempArray.Select(c => (float)c).ToArray();
                }
                else
                {
                    if (willRead)
                    {
                        floatArray = requestCopterID.ToCharArray().Select(c => (float)c).ToArray();
                    }
                    else
                    {
                        SetRequestIdToFloatArray(requestCopterID, out floatArray);
                    }
                }

                // target_system and target_component are fixed at 1 rather than taken from the
                // connection's ids.
                await SendMessageAsync(
                    new mavlink_request_command_t
                    {
                        command = (byte)(requestCopterID.Length >= COPTER_ID_REQUEST_COMMAND_LENGTH_AFTER_BOOTING ? COPTER_ID_READ : (willRead ? 0x11 : 0x10)),
                        target_system = 1,
                        target_component = 1,

                        ext1 = floatArray
                    }
                );
            }
        }

        /// <summary>
        /// Reacts only to a change notification named "_externalControlEnabled", the string nameof
        /// yields for the field. While that field is true, it shows the not-supported prompt once,
        /// with 2000 as the second argument. Other names are ignored.
        /// </summary>
        protected async void Copter_PropertyChangedForeign(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_externalControlEnabled):
                    if (_externalControlEnabled)
                    {
                        this.DoPromptOnce<EHCopter>(nameof(LanguageKeys.TTS_Feature_NotSupported), 2000);
                    }
                    return;
            }
        }

        // The first versions of four members whose build copies come from
        // EHCopter.DgpsAndMissions.OtherVersion, .FlightCommands.OtherVersion and
        // .ArmAndSetMode.OtherVersion (the build holds one copy of each). The boot-loader and home-position ones use
        // WaitCmdAndPayloadMessage, WaitMavlinkCmdCallback, _mavlinkSeq and MavCmd home-position
        // values, which exist nowhere.

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<uint?> RequestBootLoaderVersionAsync(int milliSeconds = 1000)
        {
            // The request carries command 0x0E, the same value later passed to
            // WaitCmdAndPayloadMessage together with the version-check message id.
            mavlink_request_command_t version = new mavlink_request_command_t
            {
                command = 0x0E
            };
            this.SendMessageAsync(version);
            try
            {
                Task<PrireraCopter.VersionPackage> task = _internalCopter.WaitCmdAndPayloadMessage((byte)mavlink_version_check_t.MAVLINK_MSG_ID, version.command, milliSeconds);
                // Returns the payload's bootloader_version only when the wait task has already
                // completed; otherwise, or on TimeoutException, the result is null.
                if (task.IsCompleted == false)
                {
                    return null;
                }
                return task.Result.Payload.bootloader_version;
            }
            catch (TimeoutException e)
            {
                return null;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Mission> GetHomePositionAsync(int millSeconds = 2000)
        {
            // The incremented sequence number is passed to WaitMavlinkCmdCallback together with
            // the command id.
            int iSeq = ++_mavlinkSeq;
            await SendMessageAsync(
                new mavlink_command_long_t
                {
                    command = (byte)MavCmd.MAV_CMD_GET_HOME_POSITION,
                    param1 = 0,
                    param2 = 0,
                    param3 = 0,
                    param4 = 0,
                    param5 = 0,
                    param6 = 0,
                    param7 = 0,
                }
            );

            try
            {
                var resp = await this._internalCopter.WaitMavlinkCmdCallback(iSeq, (int)MavCmd.MAV_CMD_GET_HOME_POSITION, millSeconds);
                // A reply becomes a Mission built from its result, progress, result_param1 and
                // result_param2. No reply, or any exception while waiting, gives null.
                if (resp != null)
                    return new Mission(
                        null,
                        resp.result,
                        resp.progress,
                        resp.result_param2,
                        new PointMissionDelegate(resp.result_param2, resp.progress, (float)resp.result_param1),
                        true
                    );
            }
            catch (Exception)
            {
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> SetHomePositionAsync(double latitude, double longitude, float altitude, int millSeconds = 2000)
        {
            int iSeq = ++_mavlinkSeq;
            // param1 is 1, and the position goes in param2, param3 and param5. The coordinates are
            // narrowed from double to float, which keeps about 7 significant digits, so a
            // longitude of 121.4737021 is stored to within about 0.000004 degree.
            await SendMessageAsync(new mavlink_command_long_t
            {
                command = (byte)MavCmd.MAV_CMD_DO_SET_HOME,
                param1 = 1,
                param2 = (float)latitude,
                param3 = (float)longitude,
                param5 = altitude,
            });

            try
            {
                var resp = await this._internalCopter.WaitMavlinkCmdCallback(iSeq, (int)MavCmd.MAV_CMD_DO_SET_HOME, millSeconds);
                // Success means the reply's result is 0; no reply, a timeout or any exception
                // returns false.
                if (resp != null)
                    return resp.result == 0;

            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Under the running lock, sends an RC override of 1501 on channels 1 to 4, waits 500 ms,
        /// and checks Channel1 to Channel4. It succeeds only once all four read 1480 to 1520 and
        /// more than 1000 ms have passed since the start or since the last out-of-range reading.
        /// After retryTimes rounds without that, it returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<bool> MakeSureToSetChannelsTo1500(int retryTimes = 4)
        {
            var tryTime = 0;
            var success = false;
            // tickStart is taken before the first send. Readings that are in range from the first
            // round can therefore pass no earlier than the second round, since only about 500 ms
            // elapse before the first check.
            var tickStart = Environment.TickCount;


            while (success == false)
            {
                using (await this.AutoLockRunningAsync())
                {
                    const int DELAY = 500;
                    ++tryTime;
                    if (tryTime > retryTimes)
                    {

                        return success;
                    }

                    try
                    {
                        // An IOException from the send is ignored, and the readings are still
                        // checked after the delay.
                        await this.SendMessageAsync(new mavlink_rc_channels_override_t { chan1_raw = 1501, chan2_raw = 1501, chan3_raw = 1501, chan4_raw = 1501 });
                    }
                    catch (IOException e)
                    {
                    }

                    await Task.Delay(DELAY);

                    foreach (var value in new[] { this.Channel1, this.Channel2, this.Channel3, this.Channel4 })
                    {
                        if (value < 1480 || value > 1520)
                        {
                            success = false;
                            // Any reading out of range restarts the 1000 ms window and ends this
                            // round's check.
                            tickStart = Environment.TickCount;
                            break;
                        }
                        else if (Environment.TickCount - tickStart > DELAY * 2)
                        {
                            success = true;
                        }
                    }
                }
            }

            // Reached only after a round has set success, so the result here is true.
            return true;
        }
    }
}
