/*
 * Starts the aircraft and puts it into a controlled flight mode. StartAsync first prepares the
 * autopilot according to its type, by changing mode or pushing neutral stick values. It then
 * forces the reported state to TakingOff and sends takeoff commands, or for Apollo_ME arms the
 * copter and switches it to auto. A shared takeoff counter lets a newer start call end an older
 * call's wait. TryEnter2ControlledState sends one mode request and then polls until the mode
 * matches, the time runs out or the copter is disabled.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PrireRa.Geography;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Copters
{
  /// <summary>
  /// 无人机总操作类。
  /// </summary>
  public partial class EHCopter
    : CopterImplSharedPart,
    ICopter, ICopterStatus, IVisibleStatus, ILocation, ILocation2D, IAttitude,
    ICopterEvents, ICopterActions, ICopterActionsSharedByCopterManager, ICopterMissionActions, ICopterCommunication
  {
    #region Core Actions
    #region Start

    #region StartAsynce

    #region Unstable

    /// <summary>
    /// <para>使无人机启动。</para>
    /// <para>尝试进入电机转动状态。旋翼工作。</para>
    /// </summary>
    /// <param name="alt">起飞高度。</param>
    /// <returns>是否成功启动。</returns>
    public async Task<bool> StartAsync(float alt)
    {
      // Each call gets its own number, so the Apollo_ME wait loop below stops as soon as a later
      // call raises the counter.
      var currentTakeOffCount = ++this._takeOffCount;
      var isGeotech = this.ApType == ApType.PrireRa_Geotech_V3 && CopterType == PrireRaCopterType.M160;
      var isGeotechbeginner = CopterType == PrireRaCopterType.M300 && ApType == ApType.PrireRa_Geotech_Beginner;

      if (this.ApType == ApType.PrireRa_Geotech_V2)
      {
        if (!IsUnlocked && Mode == FlightMode.Auto)
        {
          await SetModeAsync(FlightMode.AltHold, 2000).ConfigureAwait(false);
        }
      }
      else if (this.ApType == ApType.PrireRa_Geotech_Beginner)
      {
        if (!IsUnlocked)
        {
          // When locked, the copter switches to EH_Acro2 if it is in EH_Stable2 and to EH_Ignore
          // otherwise; the result of this mode change is not checked.
          await SetModeAsync((Mode == FlightMode.EH_Stable2 ? FlightMode.EH_Acro2 : FlightMode.EH_Ignore), 2000).ConfigureAwait(false);
        }
        else
        {
          if (!(await SetModeAsync(FlightMode.EH_Ignore, 2000)))
          {
            return false;
          }

          // When already unlocked, channels 1 to 4 are sent at trim and channel 8 at maximum,
          // three times over, and the copter gets 500 ms to report them back.
          await SetChannelsAsyncInner(channel1Raw: ChannelTrimValue, channel2Raw: ChannelTrimValue, channel3Raw: ChannelTrimValue, channel4Raw: ChannelTrimValue, channel8Raw: ChannelMaxValue).ConfigureAwait(false);
          await Task.Delay(50);

          await SetChannelsAsyncInner(channel1Raw: ChannelTrimValue, channel2Raw: ChannelTrimValue, channel3Raw: ChannelTrimValue, channel4Raw: ChannelTrimValue, channel8Raw: ChannelMaxValue).ConfigureAwait(false);
          await Task.Delay(50);

          await SetChannelsAsyncInner(channel1Raw: ChannelTrimValue, channel2Raw: ChannelTrimValue, channel3Raw: ChannelTrimValue, channel4Raw: ChannelTrimValue, channel8Raw: ChannelMaxValue).ConfigureAwait(false);
          await Task.Delay(500);

          // Start goes on only if channel 3 reads trim and channel 8 reads at least 1850, which
          // shows the override took effect.
          if (!(Channel3 == ChannelTrimValue && Channel8 >= 1850))
          {
            return false;
          }
        }
      }
      else if (isGeotech)
      {
        // An armed Geotech V3 copter must be in one of the two pre-auto modes; if it is not, it is
        // moved to EH_PreAutoKeepOrigin, and a failed change aborts before any state is forced.
        if (IsUnlocked && Mode != FlightMode.EH_PreAutoKeepOrigin && Mode != FlightMode.EH_PreAutoSafeHold)
        {
          if (!await SetModeAsync(FlightMode.EH_PreAutoKeepOrigin, 2000).ConfigureAwait(false))
          {
            return false;
          }
        }
      }
      else
      {
        // Any other autopilot type is refused without touching the state.
        return false;
      }

      // The state is forced to TakingOff before any command goes out. The 2 s background check
      // below clears it if the aircraft still reports landed; a start that sends no takeoff
      // clears it too.
      _forcedState = CopterState.TakingOff;
      State = CopterState.TakingOff;
      if (this.FirmwareVersion >= 0x3101 || this.ApType == ApType.PrireRa_Geotech_Beginner || isGeotech)
      {
        // Geotech V3 puts the height in the first command parameter and zero in the seventh; the
        // others do the reverse. For alt 30, V3 sends AP_ADVANCED_TAKEOFF with (30, …, 0) and the
        // others send TAKEOFF with (0, …, 30).
        var startAlt = isGeotech ? alt : 0;
        var finalAlt = isGeotech ? 0 : alt;

        // Both Geotech types get the command three times, 50 ms apart; every other type gets it
        // once.
        var times = isGeotech || isGeotechbeginner ? 3 : 1;
        while (times-- > 0)
        {
          await this._internalCopter.DoCommandAsync(isGeotech ? MAV_CMD.AP_ADVANCED_TAKEOFF : MAV_CMD.TAKEOFF, startAlt, 0, 0, 0, 0, 0, finalAlt).ConfigureAwait(false);
          await Task.Delay(50);
        }

        // Geotech types use the inner channel setter and the others use the public one; in both
        // cases neutral sticks are sent twice, 50 ms apart.
        if (isGeotech || isGeotechbeginner)
        {
          await SetChannelsAsyncInner(channel1Raw: ChannelTrimValue, channel2Raw: ChannelTrimValue, channel3Raw: ChannelTrimValue, channel4Raw: ChannelTrimValue).ConfigureAwait(false);
        }
        else
        {
          await SetChannelsAsync(channel1Raw: ChannelTrimValue, channel2Raw: ChannelTrimValue, channel3Raw: ChannelTrimValue, channel4Raw: ChannelTrimValue).ConfigureAwait(false);
        }

        await Task.Delay(50);

        if (isGeotech || isGeotechbeginner)
        {
          await SetChannelsAsyncInner(channel1Raw: ChannelTrimValue, channel2Raw: ChannelTrimValue, channel3Raw: ChannelTrimValue, channel4Raw: ChannelTrimValue).ConfigureAwait(false);
        }
        else
        {
          await SetChannelsAsync(channel1Raw: ChannelTrimValue, channel2Raw: ChannelTrimValue, channel3Raw: ChannelTrimValue, channel4Raw: ChannelTrimValue).ConfigureAwait(false);
        }
        Task.Run(async () =>
        {
          await Task.Delay(2000).ConfigureAwait(false);
          if (IsLandedState == true || IsLanded == true)
          {
            _forcedState = null;
          }
        });
          return true;
      }
      else if (this.CopterType == PrireRaCopterType.Apollo_ME)
      {
        await UnlockAsync().ConfigureAwait(false);

        // Polls up to four times at 500 ms intervals, about 2 s in all, for the unlock; a newer
        // StartAsync call ends the wait early.
        for (int i = 0; currentTakeOffCount == this._takeOffCount && i < 4; i++)
        {
          await Task.Delay(500).ConfigureAwait(false);
          if (this.IsUnlocked == true)
          {
            await AutoAsync().ConfigureAwait(false);
            return true;
          }
        }
        // The copter never unlocked or a newer call took over, so the forced TakingOff state is
        // dropped and the start fails.
        _forcedState = null;
        return false;
      }
      else
      {
        // No takeoff is sent for this type and firmware, so the forced state is dropped.
        _forcedState = null;
        return false;
      }
    }

    #endregion
    #endregion

    #region StartAsync

    #region Unstable

    #region TryEnter2ControlledState

    /// <summary>
    /// <para>进入可以飞行的控制状态。</para>
    /// </summary>
    /// <param name="mode">进入之后的飞行模式。</param>
    /// <param name="millisecondsTimeout">若为负，则会不断尝试进入到该状态，直到永远。若为 0，则不会尝试。否则，若超时则抛出异常。</param>
    /// <returns>任务。</returns>
    public async Task<bool> TryEnter2ControlledState(FlightMode mode, int millisecondsTimeout)
    {
      // Only EH_PreAutoKeepOrigin is accepted; any other mode throws.
      if (mode != FlightMode.EH_PreAutoKeepOrigin) throw new NotSupportedException();
      var flag = false;
      var sw = Stopwatch.StartNew();
      // A negative timeout loops with no time limit, and the loop also ends as soon as the copter
      // is disabled.
      while ((millisecondsTimeout < 0 || sw.ElapsedMilliseconds <= millisecondsTimeout) && this.IsEnabled)
      {
        var s = this.State;
        switch (s)
        {
          case CopterState.Error:
          case CopterState.Unknown:
            throw new InvalidOperationException("不能在无人机处于 Error 或 Unknown 状态的时候设置模式。");
          // If the copter is already armed or flying in the wanted mode, nothing needs to be sent.
          case CopterState.Armed:
          case CopterState.Flying:
            {
              if (mode == this.Mode)
              {
                return true;
              }
            }
            break;
          default:
            break;
        }

        // The mode request goes out only once, marked by the flag; later passes just check whether
        // the reported mode now matches.
        if (!(flag && this.Mode == mode))
        {
          if (!flag)
          {
            await this.SetModeAsync(mode, millisecondsTimeout).ConfigureAwait(false);
            flag = true;
          }
        }
        else
        {
          return true;
        }
      }
      // Reached when the timeout expired or the copter was disabled before the wanted mode was
      // seen.
      return false;
    }

    #endregion

    #endregion

    #endregion
    #endregion
    #endregion
  }
}
