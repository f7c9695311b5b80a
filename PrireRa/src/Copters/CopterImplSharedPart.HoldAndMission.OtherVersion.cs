/*
 * Sends mode and stick-channel commands that move a copter into altitude hold, following, position
 * hold or mission flight, picking the flight mode by autopilot type. Most methods record the
 * intended state in DesiredState, call SetModeAsync with 2000 as its second argument and, in most
 * branches only when that reports success, centre all four channels at ChannelTrimValue. Following
 * instead snapshots offsets to the target and starts a background loop.
 */
using System;
using System.Threading.Tasks;
using PrireRa;
using PrireRa.Geography;

namespace PrireRa.Copters
{
	public abstract partial class CopterImplSharedPart : EHObservableObject, ILocation, ILocation2D
	{
		/// <summary>
		/// Switches to altitude hold and centres the stick channels.
		/// </summary>
		public async Task HoldAltitudeAsync()
		{
			DesiredState = CopterState.AltitudeHold;
			// If ApType is neither Apm nor Dji, only DesiredState changes and no command is sent.
			if (ApType == ApType.Apm)
			{
				if (await SetModeAsync(FlightMode.AltHold, 2000).ConfigureAwait(false))
					await SetChannelsAsync(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue).ConfigureAwait(false);
			}
			else if (ApType == ApType.Dji)
			{
				if (await SetModeAsync(FlightMode.DjiAltHold, 2000).ConfigureAwait(false))
					await SetChannelsAsync(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Starts following the given target, keeping the current offsets to it.
		/// </summary>
		public async Task FollowAsync(IVisibleStatus target, bool keepYawDiff, bool keepFacingTarget, bool keepAltDiff)
		{
			if (IsNewFCS)
			{
				// Returns silently when disconnected, locked, asked to follow itself, or while
				// emergency hover is active.
				if (!IsConnected || !IsUnlocked || ReferenceEquals(this, target) || IsEmergencyHoverActive)
					return;

				_followTarget = target;
				_followTargetOriginalAlt = ((ILocation)target).Altitude;
				// The altitude offset is this copter's altitude minus the target's, e.g. 50 m here
				// and 30 m for the target gives 20.
				_followAltDifference = Altitude - _followTargetOriginalAlt;
				_followDistance = (float)LocationExtensions.CalcDistance2D((ILocation2D)target, this);
				_followKeepYawDiff = keepYawDiff;
				_followKeepFacingTarget = keepFacingTarget;
				_followKeepAltDiff = keepAltDiff;
				// CalcDirection2D returns radians here; the stored direction is in degrees.
				_followSelfDirectionFromTarget = (float)GeographyUtils.RadToDeg(LocationExtensions.CalcDirection2D((ILocation2D)target, this));
				_followTargetOriginalYaw = GeographyUtils.NormalizeDirection(((IAttitude)target).Yaw);

				// The fields above are refreshed even when already following, so a repeat call
				// only updates the offsets without starting a second loop.
				if (DesiredState == CopterState.Following)
					return;

				// The loop is started with Task.Run and not awaited, so FollowAsync returns as
				// soon as the loop is started.
				Task.Run(() => FollowLoopAsync());
			}
			else
			{
				FollowOld(target, keepYawDiff, keepFacingTarget, keepAltDiff);
			}
		}

		/// <summary>
		/// Centres the stick channels and switches to position hold.
		/// </summary>
		public async Task HoverAsync()
		{
			if (IsNewFCS)
				DesiredState = CopterState.Hovering;

			if (ApType == ApType.Px4)
			{
				// Ghost2 uses the inner channel setter, while other Px4 copters go through
				// SetChannelsAsync.
				if (CopterType == CopterType.Ghost2)
					await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue);
				else
					await SetChannelsAsync(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue);
				// For Px4 the channels are centred before the mode switch, and the mode result is
				// not checked.
				await SetModeAsync(FlightMode.Px4Loiter, 2000).ConfigureAwait(false);
			}
			else if (ApType == ApType.Dji)
			{
				if (await SetModeAsync(FlightMode.DjiLoiter, 2000).ConfigureAwait(false))
					await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue).ConfigureAwait(false);
			}
			else if (ApType == ApType.Apm)
			{
				// Apm centres the channels both before the Loiter switch and again after it
				// succeeds.
				await SetChannelsAsync(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue);
				if (await SetModeAsync(FlightMode.Loiter, 2000).ConfigureAwait(false))
					await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Switches to mission flight and centres the stick channels.
		/// </summary>
		public async Task StartMissionAsync()
		{
			DesiredState = CopterState.Mission;
			if (ApType == ApType.Px4)
			{
				await SetModeAsync(FlightMode.Px4Mission, 2000).ConfigureAwait(false);
			}
			else if (ApType == ApType.Apm)
			{
				if (await SetModeAsync(FlightMode.Auto, 2000).ConfigureAwait(false))
				{
					// After a successful switch, Apm and Dji wait 200 ms before centring the
					// channels; Px4 sends no channel command.
					await Task.Delay(200);
					await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue).ConfigureAwait(false);
				}
			}
			else if (ApType == ApType.Dji)
			{
				if (await SetModeAsync(FlightMode.DjiMission, 2000).ConfigureAwait(false))
				{
					await Task.Delay(200);
					await SetChannelsAsyncInner(ChannelTrimValue, ChannelTrimValue, ChannelTrimValue, ChannelTrimValue).ConfigureAwait(false);
				}
			}
		}
	}
}
