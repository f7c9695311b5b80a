/*
 * Turns each heartbeat's raw autopilot state into this copter's properties: vehicle type, arm
 * state, flight mode and sub-mode, plus a one-time parameter fetch of firmware version and copter
 * type, before raising the heartbeat event. Mission reads and writes are handed to the reader and
 * writer objects, and a mission acknowledgement can be sent on request. Flags shared across
 * heartbeats keep parameter reads from overlapping. The enums give command, result and state
 * codes, and the queue helper empties a concurrent queue.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Geography;
using System.Threading.Tasks;
using System.Collections.Generic;
using MissionList = System.Collections.Generic.IReadOnlyList<PrireRa.Copters.IMission>;

namespace PrireRa.Copters
{
	public partial class EHCopter : CopterImplSharedPart
	{
		/// <summary>
		/// Runs once per heartbeat, with iCount passed through to the event. Because it awaits
		/// parameter reads, a later heartbeat can enter while an earlier call is still waiting.
		/// </summary>
		async void ReadSystemStatusCore(ulong iCount)
		{
			IsUnlocked = _internalCopter.armed;
			switch (_internalCopter.aptype)
			{
				case MAV_TYPE.GENERIC:
					ApType = ApType.Atitos;
					break;
				case MAV_TYPE.FIXED_WING:
					ApType = ApType.FixedWing;
					break;
				case MAV_TYPE.QUADROTOR:
				case MAV_TYPE.HEXAROTOR:
				case MAV_TYPE.OCTOROTOR:
					ApType = ApType.Polymax;
					break;
				case MAV_TYPE.HELICOPTER:
					ApType = ApType.Helicopter;
					break;
				default:
					ApType = ApType.Unknown;
					break;
			}
			if (ApType == ApType.Polymax)   // To get accurate mode
			{
				// The low 16 bits of the mode word give the main flight mode.
				Mode = (FlightMode)(short)_internalCopter.mode;

				// FirmwareVersion is nullable, so this comparison is false until the version has
				// been read; sub-mode decoding starts only on a later heartbeat.
				if (IsNewFCS &&
					FirmwareVersion >= 0x05000100u)
				{
					// The high 16 bits hold a sub-mode, which is shifted into the range of each
					// main mode. For example, ALTCTL with sub-mode 2 gives InnerMode 202, and
					// STABLIZE with 2 gives 102.
					var x = (short)(_internalCopter.mode >> 16);
					switch (Mode)
					{
						case PrireRa.Copters.FlightMode.POSCTL:
							InnerMode = (InnerMode)x;
							IsInSlowLoiter = (InnerMode == PrireRa.Copters.InnerMode.SXT_POS_MODE_LOITER_T1 ||
								InnerMode == PrireRa.Copters.InnerMode.SXT_POS_MODE_LOITER_T2 ||
								InnerMode == PrireRa.Copters.InnerMode.SXT_POS_MODE_LOITER_T3);
							break;
						case PrireRa.Copters.FlightMode.ALTCTL:
							InnerMode = (InnerMode)(x + 200);
							IsInSlowLoiter = (InnerMode == PrireRa.Copters.InnerMode.SXT_MODE_ALT_LOITER_T1);
							break;
						case PrireRa.Copters.FlightMode.STABLIZE:
							InnerMode = (InnerMode)(x + 100);
							IsInSlowLoiter = (InnerMode == PrireRa.Copters.InnerMode.SXT_MODE_STABILIZE_LOITER_T1);
							break;
						default:
							InnerMode = (InnerMode)(-1);
							IsInSlowLoiter = false;
							break;
					}
				}

				// On the new FCS this method leaves ArmState untouched for multirotors.
				if (!IsNewFCS)
                {
					ArmState = IsUnlocked
						? ArmStateType.Armed
						: ArmStateType.Disarm;
				}
			}
			else if (ApType == ApType.FixedWing)
			{
				ArmState = IsUnlocked
					? ArmStateType.Armed
					: ArmStateType.Disarm;
				// Mode changes only when the conversion succeeds; otherwise the previous mode is
				// kept.
				if (ConvertMavlinkModeToFlightModeForFixedWing(
					_internalCopter.mode, out FlightMode mode))
				{
					this.Mode = mode;
				}
			}
			else if (ApType == ApType.Helicopter)
			{
				ArmState = IsUnlocked
					? ArmStateType.Armed
					: ArmStateType.Disarm;
				if (ConvertMavlinkModeToFlightModeForHelicopter(
					_internalCopter.mode, out FlightMode mode))
				{
					this.Mode = mode;
				}
				// Helicopters store the high 16 bits as InnerMode with no offset.
				this.InnerMode = (InnerMode)(short)(_internalCopter.mode >> 16);
			}

			++HeartbeatCount;
			IsCheckingConnection = false;

			// The flag stops a second heartbeat from starting another read while one is pending.
			// FirmwareVersion stays null after a timeout, so the read repeats on later heartbeats.
			if (ApType == ApType.Polymax
				&& FirmwareVersion == null
				&& !_fetchingFirmwareVersion)
			{
				try
				{
					this._fetchingFirmwareVersion = true;
					var ver = await GetParamAsync(
						EHCopterStringTable.Get(19984),
						millisecondsTimeout: 5000).ConfigureAwait(false);
					FirmwareVersion = (uint)ver;
				}
				catch (TimeoutException) { }
				finally { this._fetchingFirmwareVersion = false; }
			}

			// CopterType stays Unknown after a timeout, so the read is repeated on later heartbeats
			// until it succeeds.
			if (ApType == ApType.Polymax
				&& CopterType == PrireRaCopterType.Unknown
				&& !_fetchingCopterType)
			{
				try
				{
					this._fetchingCopterType = true;
					var ver = await GetParamAsync(
						EHCopterStringTable.Get(
							20020), millisecondsTimeout: 5000).ConfigureAwait(false);
					this.CopterType = (PrireRaCopterType)ver;
				}
				catch (TimeoutException) { }
				finally { this._fetchingCopterType = false; }
			}

			// The unique ID fetch runs on its own task and is not awaited. The flag is set before
			// the task starts, so a later heartbeat does not launch a second one.
			if (FirmwareVersion >= 0x3109u
				&& !_fetchingUniqueId && !IsNewFCS)
			{
				_fetchingUniqueId = true;
				Task.Run(async () =>
				{
					this.UniqueId = await _internalCopter.GetIDAsync()
						.ConfigureAwait(continueOnCapturedContext: false);
				});
			}

			// Raised only after any awaited parameter reads above have finished or timed out, up
			// to 5 seconds each.
			this.RaiseHeartbeatReceived(new HeartbeatReceivedEventArgs(iCount));
		}

		/// <summary>
		/// Reads missions asynchronously.
		/// </summary>
		/// <exception cref="InvalidOperationException">InvalidOperationException.</exception>
		/// <exception cref="TimeoutException">TimeoutException.</exception>
		public async Task<MissionReadWriteResult> ReadMissionsAsync(
			int? millisecondsTimeout = null)
		{
			var result = await this._missionReader.ReadMissionsAsync(
				millisecondsTimeout: millisecondsTimeout)
				.ConfigureAwait(continueOnCapturedContext: false);
			return result;
		}
		/// <summary>
		/// Writes missions asynchronously.
		/// </summary>
		/// <exception cref="InvalidOperationException">InvalidOperationException.</exception>
		/// <exception cref="TimeoutException">TimeoutException.</exception>
		public async Task<MissionReadWriteResult> WriteMissionsAsync(
			IList<IMission> missions,
			int? millisecondsTimeout = null)
		{
			if (missions == null)
				throw new ArgumentNullException(
					EHCopterStringTable.Get(20052));
			// The default allows 1000 ms per mission. For example, 5 missions give 5000 ms, and an
			// empty list gives 0.
			if (millisecondsTimeout == null)
				millisecondsTimeout = missions.Count * 1000;

			var result = await _missionWriter.WriteMissionsAsync(
				missions, millisecondsTimeout.Value);
			// The tracked mission sequence restarts at 0 after every write, whatever the result.
			_CurrentMissionSeq = 0;
			return result;
		}
		/// <summary>
		/// Sends an accepted mission acknowledgement to the flight controller.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="InvalidOperationException"></exception>
		/// <exception cref="TimeoutException"></exception>
		public async Task SendMissionClearDataAckAsync()
		{
			// Addressed to the copter's own system and component IDs, and always reports ACCEPTED.
			var packet48 = new mavlink_mission_ack_t()
			{
				target_component = _internalCopter.compid,
				target_system = _internalCopter.sysid,
				type = (byte)MAV_MISSION_RESULT.MAV_MISSION_ACCEPTED
			};
			await _internalCopter.GeneratePacketAsync(
				MAVLINK_MSG_ID.MISSION_ACK, packet48)
				.ConfigureAwait(false);
		}

		public enum CANCmd
		{
			GetVersion = 0x32,
			CalibrateBallPTZ = 0x41,
			TransReply = 0x52,
			TransToCANToUART = 0x72,
		}

		public enum CCUResultType : int
		{
			Succeeded = 0,
			Busying = 1,
			Timeout = 2,
			Failed = 3,
			Cancelled = 4,
			Accepted = 5,
			Declined = 6,
			Disconnected = 7,
			UnknownError = 8,
		}

		public enum LoadDeviceState : int
		{
			/// <summary>
			/// -1 marks a state that is not yet known, kept apart from the real states, which start
			/// at 0.
			/// </summary>
			Unknown = -1,
			App = 0,
			Bootloader = 1,
			RCVersion = 2,
			Release = 3,
			RunningNormal = 4,
		}

		private enum Param1ForActionType : int
		{
			SetOutput = 0,
			AdjustLight = 1,
			Unlock = 2,
			GetOutput = 3,
		}

		[FlagsAttribute]
		public enum Param2ForCCUNumber : int
		{
			CCU1 = 0,
			CCU2 = 1,
		}

		public enum PowerCommands : int
		{
			PowerOn = 0,
			PowerOff = 1,
			PowerIdles = 2,
			PowerWakeUp = 3,
			PmuDown = 4,
			Vindictive = 5,
		}
	}

	internal static class ConcurrentQueueHelper
	{
		/// <summary>
		/// Dequeues until TryDequeue fails. This is not atomic, so items enqueued by other threads
		/// while the loop runs may also be removed.
		/// </summary>
		public static void Clear<T>(this ConcurrentQueue<T> queue)
		{
			T item;
			while (queue.TryDequeue(out item))
			{
			}
		}
	}
}
