/*
 * Holds the copter state shared by all copter types and the flight-command entry points they build
 * on. The constructor fills default ESC, sensor, power and channel collections and subscribes
 * Copter_PropertyChanged; Dispose removes that handler again. Many command methods are virtual and
 * only return TaskUtils.CompletedTask here, while FlyToAsync, StopEmergencyHover and SetTargets
 * change state or desired channel values directly. StartWorking launches three polling loops that
 * refresh flight distance, flight time and altitude notifications until StopWorking cancels the
 * shared _workingCts. Helpers map flight and avatar modes to CopterState and raise property
 * changes only when a value actually differs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using PrireRa.Models;
using PrireRa.Geography;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart : EHObservableObject, ILocation, ILocation2D
    {
        public event EventHandler<CCUDataReceivedEventArgs> CCUDataReceived;

        public event EventHandler<ExtSensorData> ExtSensorDataReceived;

        public event EventHandler<ObstaclesDistance> ObstaclesDistanceReceived;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CopterImplSharedPart()
        {
            // New instances start with _IsMasterFC set; nothing in the constructor clears it.
            _IsMasterFC = true;

            // Sixteen ESC slots numbered 1 to 16, so a slot's Index is its list position plus one
            // (position 0 holds Index 1, position 15 holds Index 16).
            _stgEscInfos = new List<StgEscInfo>()
            {
                new StgEscInfo()
                {
                    Index = 1
                },
                 new StgEscInfo()
                {
                    Index = 2
                },
                  new StgEscInfo()
                {
                    Index = 3
                },
                   new StgEscInfo()
                {
                    Index = 4
                },
                    new StgEscInfo()
                {
                    Index = 5
                },
                     new StgEscInfo()
                {
                    Index = 6
                },
                      new StgEscInfo()
                {
                    Index = 7
                },
                       new StgEscInfo()
                {
                    Index = 8
                },
                        new StgEscInfo()
                {
                    Index = 9
                },
                        new StgEscInfo()
                {
                    Index = 10
                },
                        new StgEscInfo()
                {
                    Index = 11
                },
                        new StgEscInfo()
                {
                    Index = 12
                },
                        new StgEscInfo()
                {
                    Index = 13
                },
                        new StgEscInfo()
                {
                    Index = 14
                },
                        new StgEscInfo()
                {
                    Index = 15
                },
                        new StgEscInfo()
                {
                    Index = 16
                }
            };



            _stgBcuInfo = new PrireRaSelfDevelopedBcuInfo();
            // The instance counts as active from construction until Dispose clears the flag.
            _isActive = true;

            // Channels 5 and 8 start at 1100, the same value stored below as _channelMinValue.
            _DesiredChannel5 = 1100;
            _DesiredChannel8 = 1100;

            // The wanted state is Preparing while the actual state stays Unknown until something
            // assigns State, such as FlyToAsync, StopEmergencyHover or SetStateAccordingToModeNew.
            _DesiredState = CopterState.Preparing;
            _State = CopterState.Unknown;
            _InnerMode = InnerMode.None;

            // _seats starts as 32 zero bytes.
            _seats = new byte[32];
            _filled_seats = 0xff;

            // The channel range is centred on 1500 and spans 400 either way, from 1100 to 1900;
            // EnsureChannelsSetAsync sends the same three values.
            _channelMidValue = 1500;
            _channelMaxValue = 1900;
            _channelMinValue = 1100;

            // Two GPS slots; only the first starts marked as installed and in use.
            _gpsList = new List<GPS>
            {
                new GPS()
                {
                    IsInUsed = true,
                    IsInstalled = true
                },
                new GPS(),
            };


            // Accelerometers, gyros and compasses each get four slots and barometers two, and in
            // every one of these lists only the first entry starts as installed.
            _accelerometers = new List<Accelerometer>
            {
                new Accelerometer()
                {
                     IsInstalled = true
                },
                new Accelerometer(),
                new Accelerometer(),
                new Accelerometer(),
            };


            _barometers = new List<Barometer>
            {
                new Barometer()
                {
                     IsInstalled = true
                },
                    new Barometer()
            };


            _gyros = new List<Gyro>
            {
                new Gyro()
                {
                     IsInstalled = true
                },
                new Gyro(),
                new Gyro(),
                new Gyro(),
            };



            _radars = new List<Radar>
            {
                new Radar()
            };


            _compasses = new List<Compass>
            {
                new Compass()
                {
                     IsInstalled = true
                },
                new Compass(),
                new Compass(),
                new Compass(),
            };




            // Both visual-navigation slots, and the single radar above, start with default values
            // and no installed flag set here.
            _visualNavigations = new List<VisualNavigation>
            {
                 new VisualNavigation(),
                  new VisualNavigation(),
            };


            // PMUs are numbered 1 to 3 and the single PCU is numbered 1, following the same
            // one-based Index rule as the ESC list.
            _pmus = new List<PMU>
            {
                  new PMU(){
                    Index = 1
                  },
                  new PMU(){
                    Index = 2
                  },
                  new PMU(){
                    Index = 3
                  }

            };


            _pcus = new List<PCU>() { new PCU() { Index = 1 } };
            _engine = new Engine();
            _powerBattery = new PowerBattery();
            _bms = new BMS();

            // Dispose removes this handler, so every constructed instance should be disposed to
            // release the subscription.
            PropertyChanged += Copter_PropertyChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Dispose()
        {
            // Unsubscribes the handler attached in the constructor and marks the instance
            // inactive.
            PropertyChanged -= Copter_PropertyChanged;
            _isActive = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task FloatAsync()
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task FlyToAsync(double lat, double lng)
        {
            // Uses the copter's current Altitude as the target height, so only the horizontal
            // position changes.
            return FlyToAsync(lat, lng, Altitude);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task FlyToAsync(double lat, double lng, float alt)
        {
            // On the IsNewFCS path the core fly-to call starts before DesiredState becomes Guided,
            // and the caller receives that same task.
            if (IsNewFCS)
            {
                var task = FlyToCoreAsync(lat, lng, alt);
                DesiredState = CopterState.Guided;
                return task;
            }

            // On the other path following is cancelled and State becomes Interacting before the
            // fly-to call starts.
            _shouldFollow = false;
            State = CopterState.Interacting;
            return FlyToCoreAsync(lat, lng, alt);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task FollowAsync(IVisibleStatus target, bool keepYawDiff = false, bool keepFacingTarget = true, bool keepAltDiff = true)
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task HoverAsync()
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task AutoAsync()
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task LandAsync()
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task ReturnToLaunchAsync()
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task ReturnExAsync(RtlType type)
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task ForceToLandAsync()
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task SetChannelsAsync(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null,
            ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null,
            ushort? ch9 = null, ushort? ch10 = null, ushort? ch11 = null, ushort? ch12 = null, ushort? ch13 = null, ushort? ch14 = null,
            ushort? ch15 = null, ushort? ch16 = null)
        {
            // Returns TaskUtils.CompletedTask and ignores every channel argument;
            // EnsureChannelsSetAsync calls this method.
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task StartEmergencyHoverAsync()
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopEmergencyHover()
        {
            // State and DesiredState both move to Hovering only when the copter is currently
            // emergency hovering; any other state is left as it is.
            if (State == CopterState.EmergencyHovering)
            {
                State = DesiredState = CopterState.Hovering;
            }
            // The flag is written only when it is set, so calling this again when it is already
            // false assigns nothing.
            if (IsEmergencyHoverActive)
            {
                IsEmergencyHoverActive = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task PauseGuidedAsync()
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task ContinueGuidedAsync()
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task CircleAsync(double lat, double lng, uint radius, short rate)
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task SendDGPSDataAsync(byte[] data)
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> SetModeAsync(FlightMode mode, int millisecondsTimeout = 2000)
        {
            // Waits the whole timeout and then returns true whatever mode was passed; with the
            // default that is 2000 ms.
            await Task.Delay(millisecondsTimeout)
                ;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task<string> GetCopterIDAsync(CancellationToken ct, int millisecondsTimeout = 5 * 1000)
        {
            // Returns a completed task whose result is null.
            return Task.FromResult<string>(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task FlyToAndQLoiter(double lat, double lng, float alt)
        {
            return TaskUtils.CompletedTask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Task DoMicroMovement(int direction, float distance)
        {
            return TaskUtils.CompletedTask;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual async Task EnsureChannelsSetAsync()
        {
            // Resends the channels only while the copter is unlocked and the last channel setting
            // was not marked valid, so repeat calls after a success do nothing.
            if (!IsSetChannelValidOnLastSetting && IsUnlocked)
            {
                try
                {
                    // Channel 2 is sent at 1100, channel 3 at 1900 and every other channel at the
                    // 1500 centre value.
                    await SetChannelsAsync(1500, 1100, 1900, 1500, 1500, 1500, 1500, 1500, 1500, 1500, 1500, 1500, 1500,
                         1500, 1500, 1500).ContinueWith((task) =>
                         {
                             // The continuation runs whether the send faulted or not and records
                             // the outcome; awaiting the continuation does not rethrow the send's
                             // exception, and the empty catch swallows anything else.
                             IsSetChannelValidOnLastSetting = !task.IsFaulted;
                         }


                         );


                }
                catch
                {

                }

            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected CopterState GetDesiredStateFromAvatarMode(AvatarMode mode)
        {
            // A copter that is locked and has no wanted state yet stays Unknown whatever the
            // avatar mode.
            if (DesiredState == CopterState.Unknown && !IsUnlocked)
            {
                return CopterState.Unknown;
            }

            // Example: AvatarMode.Manual gives Flying, AvatarMode.CirclingProhibition gives
            // Landing, and any mode not listed gives Preparing.
            switch (mode)
            {
                case AvatarMode.Guided:
                case AvatarMode.Free:
                case AvatarMode.Manual:
                case AvatarMode.FirstPerson:
                    return CopterState.Flying;

                case AvatarMode.Landing:
                case AvatarMode.CirclingProhibition:
                    return CopterState.Landing;

                default:
                    return CopterState.Preparing;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void StartWorking()
        {
            // All three loops share this source; each loop reads _workingCts again on every pass,
            // and cancellation is only seen between passes because the delays are not given the
            // token, so a loop can run for up to one more interval after StopWorking.
            _workingCts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                // Refreshes FlightDistance every _intervalUpdateFlightData.
                while (!_workingCts.IsCancellationRequested)
                {
                    UpdateFlightDataIfNeeded();
                    await Task.Delay(_intervalUpdateFlightData);

                }
            });

            // Refreshes FlightTimeSpan every _intervalToUpdateFlightTimeSpan.
            Task.Run(async () =>
            {
                while (!_workingCts.IsCancellationRequested)
                {
                    UpdateFlightTimeSpanIfNeeded();
                    await Task.Delay(_intervalToUpdateFlightTimeSpan);
                }
            });
            // Checks every _intervalToRaiseAltitudeChanged whether an altitude notification is
            // due.
            Task.Run(async () =>
            {
                while (!_workingCts.IsCancellationRequested)
                {
                    RaiseAltitudeChangedIfNeeded();
                    await Task.Delay(_intervalToRaiseAltitudeChanged);
                }

            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void StopWorking()
        {
            try
            {
                // Does nothing when StartWorking has never run, and any exception from Cancel is
                // swallowed.
                _workingCts?.Cancel();
            }
            catch
            {

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetTargets(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null,
            ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null,
            ushort? ch9 = null, ushort? ch10 = null, ushort? ch11 = null, ushort? ch12 = null, ushort? ch13 = null, ushort? ch14 = null,
            ushort? ch15 = null, ushort? ch16 = null, float? yaw = null)
        {
            // Only arguments that carry a value overwrite their targets; for example
            // SetTargets(ch3: 1600) changes DesiredChannel3 alone and leaves the other channels
            // and the yaw target unchanged.
            if (ch1.HasValue) DesiredChannel1 = ch1;
            if (ch2.HasValue) DesiredChannel2 = ch2;
            if (ch3.HasValue) DesiredChannel3 = ch3;
            if (ch4.HasValue) DesiredChannel4 = ch4;
            if (ch5.HasValue) DesiredChannel5 = ch5;
            if (ch6.HasValue) DesiredChannel6 = ch6;
            if (ch7.HasValue) DesiredChannel7 = ch7;
            if (ch8.HasValue) DesiredChannel8 = ch8;
            if (ch9.HasValue) DesiredChannel9 = ch9;
            if (ch10.HasValue) DesiredChannel10 = ch10;
            if (ch11.HasValue) DesiredChannel11 = ch11;
            if (ch12.HasValue) DesiredChannel12 = ch12;
            if (ch13.HasValue) DesiredChannel13 = ch13;
            if (ch14.HasValue) DesiredChannel14 = ch14;
            if (ch15.HasValue) DesiredChannel15 = ch15;
            if (ch16.HasValue) DesiredChannel16 = ch16;
            if (yaw.HasValue) DesiredYaw = yaw;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateFlightDataIfNeeded()
        {
            // Distance is measured from the take-off point to this copter, and it is not updated
            // while no take-off point is recorded.
            if (!this.TakeOffPoint.IsNullOrEmpty())
            {
                FlightDistance = TakeOffPoint.CalcDistance(this);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateFlightTimeSpanIfNeeded()
        {
            // Flight time is tracked only after a take-off time is recorded and while the copter
            // is unlocked; otherwise FlightTimeSpan keeps its last value.
            if (_takeOffTime.HasValue && IsUnlocked)
            {
                var timeSpan = DateTime.Now - _takeOffTime.Value;
                // Updates in steps of at least one interval; for example, with a 1 s interval, 3.4
                // s elapsed and FlightTimeSpan at 2.2 s, the 1.2 s gap passes and FlightTimeSpan
                // becomes 3.4 s, whereas a 0.6 s gap would leave it unchanged.
                if (timeSpan - FlightTimeSpan >= _intervalToUpdateFlightTimeSpan)
                {
                    FlightTimeSpan = timeSpan;
                }

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void SetStateAccordingToModeNew(FlightMode mode)
        {
            // Turns a reported flight mode into the displayed copter state.
            switch (mode)
            {
                case FlightMode.AUTO:
                case FlightMode.GUIDED:
                case FlightMode.LOITER:
                case FlightMode.CIRCLE:
                case FlightMode.LAND:
                case FlightMode.E_LONG_FREE:
                case FlightMode.E_LONG_MANUAL:
                case FlightMode.E_LONG_FPV:
                    // The cast keeps the numeric value, so each mode listed above maps to the
                    // CopterState member with the same underlying number; this holds only while
                    // the two enums keep those values aligned.
                    State =
                    (CopterState)mode;
                    break;
                case FlightMode.E_LONG_GUIDE:
                    // The same flight mode shows as FirstPersonFlying when the avatar source is in
                    // first-person mode, and as Flying otherwise or when there is no avatar
                    // source.
                    State = AvatarSource?.AvatarMode == AvatarMode.FirstPerson
                        ? CopterState.FirstPersonFlying
                        : CopterState.Flying;
                    break;
                case FlightMode.RTL:
                case FlightMode.VERTICAL_RTL:
                    // Both return modes are resolved through IsVerticalRtl rather than the
                    // reported mode, so VERTICAL_RTL with IsVerticalRtl false still shows
                    // ReturningToLaunch.
                    State = IsVerticalRtl ? CopterState.VerticalReturningToLaunch : CopterState.ReturningToLaunch;
                    break;
                case FlightMode.BRAKE:
                    State = CopterState.Braking;
                    break;
                case FlightMode.ERROR_CIRCLE:
                    State = CopterState.Circling;
                    break;
                case FlightMode.POSITION_AUTO:
                    State = CopterState.Auto;
                    break;
                case FlightMode.POSITION_NUDGE:
                    State = CopterState.Holding;
                    break;
                case FlightMode.POSITION_LOITER:
                    State = CopterState.Hovering;
                    break;
                case FlightMode.POSITION_GUIDE:
                    State = CopterState.Guided;
                    break;
                default:
                    // Any mode not matched above, including ones added later, shows as Preparing.
                    State = CopterState.Preparing;
                    break;
            }
        }


        void SetFieldAndRaisePropertyChanged(ref ushort? field, ushort value, string propertyName)
        {
            // The comparison is lifted to int?, so a null field never equals the new value and is
            // always overwritten with a notification; an equal value raises nothing.
            if ((int?)field != value)
            {
                field = value;
                RaisePropertyChanged(propertyName);
            }
        }

        void SetFieldAndRaisePropertyChanged(ref float? field, float value, string propertyName)
        {
            // Same rule for float?: a null field always counts as changed, and an equal value
            // raises nothing.
            if (field != value)
            {
                field = value;
                RaisePropertyChanged(propertyName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseAltitudeChanged()
        {
            // Calls yv only when it is non-null, passing this instance and EventArgs.Empty.
            if (yv != null)
                yv(this, EventArgs.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaiseAltitudeChangedIfNeeded()
        {
            // Raises when no altitude has been recorded yet, when altitude moved by 0.5 or more,
            // or when 500 ms have passed since the last raise; for example, going from 10.0 to
            // 10.3 only 200 ms after the last raise sends nothing, while the same change after 600
            // ms does.
            if (!_lastChangedAlt.HasValue ||
                Math.Abs(Altitude - _lastChangedAlt.Value) >= 0.5 ||
                DateTime.Now.AddMilliseconds(-500) >= _lastRaiseAltitudeChangedTime)
            {
                RaiseAltitudeChanged();
                // The altitude and time are recorded only when a notification is sent, so later
                // comparisons measure from the last raised altitude and time.
                _lastChangedAlt = Altitude;
                _lastRaiseAltitudeChangedTime = DateTime.Now;
            }
        }

    }
}
