/*
 * Converts a pack voltage to a charge percentage for three pack sizes, judges whether a GPS
 * reading is accurate enough, reads and writes mission lists, sends camera commands and decodes
 * two custom heartbeat packets into copter state. The heartbeat decoder sets FirmwareVersion,
 * CopterType and IsNewFCS, which the GPS check and WriteMissionAsync then read, so their results
 * depend on the heartbeats received so far. Mission reads and writes go through reader and writer
 * objects built by the two Configure methods. Those objects call back into the internal copter's
 * MAVLink calls and into the ack, count and item senders here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PrireRa.Geography;
using PrireRa.Models;
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Copters
{
	public partial class EHCopter : CopterImplSharedPart, ICopter, ICopterStatus, IVisibleStatus, ILocation, ILocation2D, IAttitude, ICopterEvents, ICopterActions, ICopterActionsSharedByCopterManager, ICopterMissionActions, ICopterCommunication, INotifyPropertyChanged, IDisposable
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetBattery4S(float voltage_battery)
		{
			int num;
			if (voltage_battery >= 16.8)
			{
				num = 100;
			}
			else if (voltage_battery >= 16.53)
			{
				num = (int)(97.0 + (double)(voltage_battery - 16.53) / 0.2699999999999996 * 3.0 + 0.5);
			}
			else if (voltage_battery >= 16.02)
			{
				num = (int)(90.0 + (double)(voltage_battery - 16.02) / 0.5100000000000016 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 15.64)
			{
				num = (int)(80.0 + (double)(voltage_battery - 15.64) / 0.379999999999999 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 15.37)
			{
				num = (int)(70.0 + (double)(voltage_battery - 15.37) / 0.27000000000000135 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 15.15)
			{
				num = (int)(60.0 + (double)(voltage_battery - 15.15) / 0.21999999999999886 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 14.97)
			{
				num = (int)(50.0 + (double)(voltage_battery - 14.97) / 0.17999999999999972 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 14.84)
			{
				num = (int)(40.0 + (double)(voltage_battery - 14.84) / 0.13000000000000078 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 14.75)
			{
				num = (int)(30.0 + (double)(voltage_battery - 14.75) / 0.08999999999999986 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 14.62)
			{
				num = (int)(20.0 + (double)(voltage_battery - 14.62) / 0.13000000000000078 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 14.44)
			{
				num = (int)(10.0 + (double)(voltage_battery - 14.44) / 0.17999999999999972 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 14.15)
			{
				num = (int)(5.0 + (double)(voltage_battery - 14.15) / 0.28999999999999915 * 5.0 + 0.5);
			}
			else if (voltage_battery >= 12f)
			{
				num = (int)(0.0 + (double)(voltage_battery - 12f) / 2.1500000000000004 * 5.0 + 0.5);
			}
			else
			{
				num = 0;
			}
			return num;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetBattery6S(float voltage_battery)
		{
			int num;
			if (voltage_battery >= 25.2)
			{
				num = 100;
			}
			else if (voltage_battery >= 24.37)
			{
				num = (int)(95.0 + (double)(voltage_battery - 24.37) / 0.8299999999999983 * 5.0 + 0.5);
			}
			else if (voltage_battery >= 24.11)
			{
				num = (int)(90.0 + (double)(voltage_battery - 24.11) / 0.26000000000000156 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 23.56)
			{
				num = (int)(80.0 + (double)(voltage_battery - 23.56) / 0.5500000000000007 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 23.09)
			{
				num = (int)(70.0 + (double)(voltage_battery - 23.09) / 0.46999999999999886 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 22.75)
			{
				num = (int)(60.0 + (double)(voltage_battery - 22.75) / 0.33999999999999986 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 22.45)
			{
				num = (int)(50.0 + (double)(voltage_battery - 22.45) / 0.3000000000000007 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 22.22)
			{
				num = (int)(40.0 + (double)(voltage_battery - 22.22) / 0.23000000000000043 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 22.04)
			{
				num = (int)(30.0 + (double)(voltage_battery - 22.04) / 0.17999999999999972 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 21.89)
			{
				num = (int)(20.0 + (double)(voltage_battery - 21.89) / 0.14999999999999858 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 21.67)
			{
				num = (int)(10.0 + (double)(voltage_battery - 21.67) / 0.21999999999999886 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 21.53)
			{
				num = (int)(5.0 + (double)(voltage_battery - 21.53) / 0.14000000000000057 * 5.0 + 0.5);
			}
			else if (voltage_battery >= 21f)
			{
				num = (int)(0.0 + (double)(voltage_battery - 21f) / 0.5300000000000011 * 5.0 + 0.5);
			}
			else
			{
				num = 0;
			}
			return num;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetBattery12S(float voltage_battery)
		{
			int num;
			if (voltage_battery >= 50.4)
			{
				num = 100;
			}
			else if (voltage_battery >= 48.6)
			{
				num = (int)(95.0 + (double)(voltage_battery - 48.6) / 1.7999999999999972 * 5.0 + 0.5);
			}
			else if (voltage_battery >= 48.05)
			{
				num = (int)(90.0 + (double)(voltage_battery - 48.05) / 0.5500000000000043 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 47.06)
			{
				num = (int)(80.0 + (double)(voltage_battery - 47.06) / 0.9899999999999949 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 46.06)
			{
				num = (int)(70.0 + (double)(voltage_battery - 46.06) / 1.0 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 45.37)
			{
				num = (int)(60.0 + (double)(voltage_battery - 45.37) / 0.6900000000000048 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 44.79)
			{
				num = (int)(50.0 + (double)(voltage_battery - 44.79) / 0.5799999999999983 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 44.32)
			{
				num = (int)(40.0 + (double)(voltage_battery - 44.32) / 0.46999999999999886 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 44.03)
			{
				num = (int)(30.0 + (double)(voltage_battery - 44.03) / 0.28999999999999915 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 43.71)
			{
				num = (int)(20.0 + (double)(voltage_battery - 43.71) / 0.3200000000000003 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 43.24)
			{
				num = (int)(10.0 + (double)(voltage_battery - 43.24) / 0.46999999999999886 * 10.0 + 0.5);
			}
			else if (voltage_battery >= 42.91)
			{
				num = (int)(5.0 + (double)(voltage_battery - 42.91) / 0.3300000000000054 * 5.0 + 0.5);
			}
			else if (voltage_battery >= 42f)
			{
				num = (int)(0.0 + (double)(voltage_battery - 42f) / 0.9099999999999966 * 5.0 + 0.5);
			}
			else
			{
				num = 0;
			}
			return num;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static float ValueToPer(float value1, float value2)
		{
			if (value2 == 0f)
			{
				return -1f;
			}
			return value1 * 100f / value2;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool MakeStateIfGPSAccurate(GPS gps)
		{
			if (FirmwareVersion.HasValue)
			{
				if (FirmwareVersion.Value >= 12288)
				{
					if ((int)CopterType == 16)
					{
						return gps.GpsFixType.IsOk();
					}
					return gps.GpsFixType.IsOk() && gps.SatCount >= 12;
				}
				return gps.GpsFixType.IsOk() && gps.SatCount >= 6;
			}
			return gps.GpsFixType.IsOk() && gps.SatCount >= 12;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<MissionReadWriteResult> ReadMissionListAsync(int? millisecondsTimeout = null)
		{
			// A null or Infinite (-1) timeout waits without limit. Zero or another negative value
			// times out at once.
			return await _missionReader.ReadMissionsAsync(ToMissionTimeout(millisecondsTimeout));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public async Task<MissionReadWriteResult> WriteMissionListAsync(IList<IMission> missions, int? millisecondsTimeout = null)
		{
			// Uses the same timeout conversion as ReadMissionListAsync. The writer sends the count
			// through WriteMissionCountAsync and the items through WriteMissionAsync.
			return await _missionWriter.WriteMissionsAsync(missions, ToMissionTimeout(millisecondsTimeout));
		}

		private static int ToMissionTimeout(int? millisecondsTimeout)
		{
			// Maps both null and Timeout.Infinite to int.MaxValue. Every other value, including
			// zero and other negatives, passes through unchanged.
			return millisecondsTimeout == null || millisecondsTimeout == Timeout.Infinite ? int.MaxValue : millisecondsTimeout.Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ConfigureMissionReader()
		{
			// The reader receives delegates rather than the internal copter itself. It fetches the
			// list with GetWPsAsync and single items with GetWPAsync, and finishes with
			// WriteMissionAckAsync. ReadMissionListAsync uses the object built here.
			_missionReader = new MissionReader(_internalCopter.GetWPsAsync, _internalCopter.GetWPAsync, WriteMissionAckAsync);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ConfigureMissionWriter()
		{
			// WriteMissionListAsync uses the writer built here.
			_missionWriter = new MissionWriter(WriteMissionCountAsync, WriteMissionAsync);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async Task WriteMissionAckAsync()
		{
			// Type 0 is the accepted result in MAVLink's mission result enum, so this acknowledges
			// the completed download.
			mavlink_mission_ack_t packet = new mavlink_mission_ack_t
			{
				target_system = _internalCopter.sysid,
				target_component = _internalCopter.compid,
				type = 0
			};
			await _internalCopter.GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_ACK, packet);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task WriteMissionAsync(IMission mission)
		{
			// IsNewFCS is set from the firmware version in AnalyzePrireRaHeartbeatPacket. Until a
			// heartbeat sets it, the old packet format is used.
			if (IsNewFCS)
			{
				// The home item (a waypoint at sequence 0) uses absolute altitude. Every other
				// item uses altitude relative to home.
				MAV_FRAME frame = (mission.Command == FlightCommand.Waypoint && mission.Sequence == 0) ? MAV_FRAME.MAV_FRAME_GLOBAL : MAV_FRAME.MAV_FRAME_GLOBAL_RELATIVE_ALT;
				mavlink_mission_item_int_t packet = new mavlink_mission_item_int_t
				{
					target_system = _internalCopter.sysid,
					target_component = _internalCopter.compid,
					command = (byte)mission.Command,
					current = 0,
					autocontinue = 1,
					frame = (byte)frame,
					x = (int)(mission.Latitude * 10000000.0),
					y = (int)(mission.Longitude * 10000000.0),
					z = mission.Altitude,
					param1 = mission.Param1,
					param2 = mission.Param2,
					param3 = mission.Param3,
					param4 = mission.Param4,
					seq = mission.Sequence
				};
				return _internalCopter.GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_ITEM_INT, packet);
			}
			return WriteMissionAsyncOld(mission);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Task WriteMissionCountAsync(ushort count)
		{
			// Announces the item total before any items are sent, so the count goes out ahead of
			// the WriteMissionAsync calls.
			return _internalCopter.SetWPTotalAsync(count);
		}

		/// <summary>
		/// 是否有存储卡
		/// </summary>
		public bool HasSdCard
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return _hasSdCard;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				_hasSdCard = value;
			}
		}

		/// <summary>
		/// 执行拍摄设备命令操作
		/// </summary>
		/// <param name="command">执行拍摄设备命令</param>
		/// <returns>调用异步方法的任务</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<DoCameraCommandResult> DoNewCameraCommandAsync(byte seq, NewCameraCommand command, byte uvCode = 0)
		{
			// The check comes before any state is set, so a missing connection leaves
			// _isPerformingCameraCommand and _cameraSeq untouched.
			if (_internalCopter == null)
			{
				throw new Exception(EHCopterStringTable.Get(15928));
			}
			_isPerformingCameraCommand = true;
			_cameraSeq = seq;
			// Each case builds a fixed frame. The two BySequence commands put uvCode in the fourth
			// byte, and every frame ends with 0xFF.
			byte[] command2;
			switch (command)
			{
			case NewCameraCommand.SystemReset:
				command2 = new byte[6]
				{
					129,
					1,
					4,
					127,
					1,
					byte.MaxValue
				};
				break;
			case NewCameraCommand.PowerDown:
				command2 = new byte[6]
				{
					129,
					1,
					4,
					127,
					0,
					byte.MaxValue
				};
				break;
			case NewCameraCommand.Photo:
				command2 = new byte[4]
				{
					192,
					11,
					0,
					byte.MaxValue
				};
				break;
			case NewCameraCommand.StartRecording:
				command2 = new byte[5]
				{
					194,
					170,
					0,
					1,
					byte.MaxValue
				};
				break;
			case NewCameraCommand.StopRecording:
				command2 = new byte[5]
				{
					194,
					170,
					0,
					0,
					byte.MaxValue
				};
				break;
			case NewCameraCommand.RequestStateBySequence:
				command2 = new byte[5]
				{
					194,
					97,
					0,
					uvCode,
					byte.MaxValue
				};
				break;
			case NewCameraCommand.RequestState:
				command2 = new byte[4]
				{
					193,
					97,
					0,
					byte.MaxValue
				};
				break;
			case NewCameraCommand.RequestStateBySequence1:
				command2 = new byte[5]
				{
					194,
					130,
					0,
					uvCode,
					byte.MaxValue
				};
				break;
			case NewCameraCommand.RequestState1:
				command2 = new byte[4]
				{
					193,
					130,
					0,
					byte.MaxValue
				};
				break;
			case NewCameraCommand.RequestSDCardState:
				command2 = new byte[4]
				{
					193,
					34,
					0,
					byte.MaxValue
				};
				break;
			default:
				throw new ArgumentException();
			}
			_internalCopter.DoNewCameraCommandAsync(seq, command2);
			// The three status queries keep their task in _inquirCurrentTask, and every other
			// command uses _currentTask. This lets a query and an action be pending at the same
			// time without replacing each other's task.
			if (command == NewCameraCommand.RequestState1 || command == NewCameraCommand.RequestSDCardState || command == NewCameraCommand.RequestState)
			{
				// The task is created unstarted, and its body can only yield Ok. The caller's
				// await finishes when other code starts it through the field, or at the latest
				// when the 10 s delay below starts it.
				var inquireTask = _inquirCurrentTask = new Task<DoCameraCommandResult>(() => DoCameraCommandResult.Ok);
				// The continuation reads the local, so a query that replaces the field within
				// 10 s does not leave this task unstarted.
				Task.Delay(10000).ContinueWith(delegate
				{
					if (!inquireTask.IsCompleted)
					{
						inquireTask.Start();
					}
				});
				return inquireTask;
			}
			// Same pattern as the query branch, with the continuation reading the local task
			// rather than the field.
			var task = _currentTask = new Task<DoCameraCommandResult>(() => DoCameraCommandResult.Ok);
			Task.Delay(10000).ContinueWith(delegate
			{
				if (!task.IsCompleted)
				{
					task.Start();
				}
			});
			return task;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected NewCameraCommand ConvertOldCameraCommandToNewCommand(CameraCommand oldCommand)
		{
			// Only the photo and camera power commands have a new equivalent.
			switch (oldCommand)
			{
			case CameraCommand.PhotoShoot:
				return NewCameraCommand.Photo;
			case CameraCommand.CameraPower_ON:
				return NewCameraCommand.SystemReset;
			case CameraCommand.CameraPower_OFF:
				return NewCameraCommand.PowerDown;
			default:
				// Any other command maps to the value -1, which none of the three listed new
				// commands uses.
				return (NewCameraCommand)(-1);
			}
		}

		/// <summary>
		/// The uint casts keep each four-byte half from sign-extending before it is widened to
		/// long. Without them, a leading byte of 0x80 or more would fill the upper bits with ones.
		/// Example: bytes 00 00 00 00 00 00 01 02 give 258.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private long HandleByteArray(byte[] tempByte, int offset = 0)
		{
			// Reads eight bytes from offset as one big-endian value, so the array must hold at
			// least offset + 8 bytes or an IndexOutOfRangeException is thrown.
			return ((long)(uint)(((tempByte[offset] & 0xFF) << 24) | ((tempByte[offset + 1] & 0xFF) << 16) | ((tempByte[offset + 2] & 0xFF) << 8) | (tempByte[offset + 3] & 0xFF)) << 32) | (uint)(((tempByte[offset + 4] & 0xFF) << 24) | ((tempByte[offset + 5] & 0xFF) << 16) | ((tempByte[offset + 6] & 0xFF) << 8) | (tempByte[offset + 7] & 0xFF));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AnalyzePrireRaHeartbeatPacket(byte[] buffer)
		{
			// The payload is read from offset 6, just after the 6-byte MAVLink v1 header.
			mavlink_prirera_heartbeat_t packet = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_heartbeat_t>(buffer, 6);
			// The version-dependent fields are refreshed only when the version changes, which also
			// clears _fetchingFirmwareVersion.
			if (FirmwareVersion != packet.version)
			{
				FirmwareVersion = packet.version;
				_internalCopter.FirmwareVersion = packet.version;
				_fetchingFirmwareVersion = false;
				// On a little-endian machine, bytes[3] is the most significant byte, so the text
				// shows the three high bytes from high to low. The low byte is appended only when
				// it is nonzero.
				byte[] bytes = BitConverter.GetBytes(packet.version);
				string firmwareVersionText = string.Format(EHCopterStringTable.Get(12418), bytes[3], bytes[2], bytes[1]);
				if (bytes[0] != 0)
				{
					firmwareVersionText = firmwareVersionText + EHCopterStringTable.Get(15964) + bytes[0];
				}
				FirmwareVersionText = firmwareVersionText;
				// The result is copied to both this object and the internal copter, and it decides
				// the packet format used by WriteMissionAsync.
				if (FirmwareVersion >= 83886081)
				{
					IsNewFCS = true;
					_internalCopter.IsNewFCS = true;
				}
				else
				{
					IsNewFCS = false;
					_internalCopter.IsNewFCS = false;
				}
			}
			// The previous type is kept so that ReinitSensorInstalledState runs only when the
			// decoded type differs. It runs after CopterType is updated, so it sees the new type.
			PrireRaCopterType copterType = CopterType;
			CopterType = (PrireRaCopterType)(packet.info_1 & 0x7F);
			HasSwitchedToGpsMode = (packet.info_1 & 0x80) != 0;
			CanTakeOff = ((packet.info_3 & 1) != 0);
			MissionOK = ((packet.info_3 & 2) != 0);
			IsVerticalRtl = ((packet.info_3 & 8) != 0);
			// Bits 1 and 2 of info_2 give an arm state from 0 to 3. Example: info_2 = 0x05 gives
			// (5 & 6) >> 1 = 2, and bit 0 marks the channel as covered.
			ArmState = (ArmStateType)((packet.info_2 & 6) >> 1);
			IsCoveredChannelByGCS = ((packet.info_2 & 1) == 1);
			// The type checked here is the one just decoded from this packet, not the previous
			// one.
			if (CopterType == PrireRaCopterType.PrireRaType9 || CopterType == PrireRaCopterType.PrireRaType10)
			{
				IsADIInside = ((packet.info_2 & 8) != 0);
				IsCBUInside = ((packet.info_2 & 0x10) != 0);
			}
			if (CopterType != copterType)
			{
				ReinitSensorInstalledState();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AnalyzePrireRaHeartbeat2Packet(byte[] buffer)
		{
			mavlink_prirera_heartbeat2_t packet = MavlinkUtil.ByteArrayToStructure<mavlink_prirera_heartbeat2_t>(buffer, 6);
			PrireRaCopterType copterType = CopterType;
			// Only the low four bits are tested. Values other than 1, 2 and 3 leave CopterType
			// unchanged.
			switch (packet.info_1 & 0xF)
			{
			case 1:
				CopterType = PrireRaCopterType.VTOL;
				// A clear bit 0 in info_3 means on the ground. This flag is updated only for the
				// VTOL case.
				OnTheGround = ((packet.info_3 & 1) == 0);
				break;
			case 2:
				CopterType = PrireRaCopterType.PrireRaType7;
				break;
			case 3:
				CopterType = PrireRaCopterType.VTOL_AM;
				break;
			}
			IsCoveredChannelByGCS = ((packet.info_2 & 1) == 1);
			if (_internalCopter != null)
			{
				// Receiving this packet at all is what marks the flight controller as an old one
				// with the extension.
				_internalCopter.IsOldFCSWithPRIRERAExt = true;
			}
			// rates_1 is read differently depending on the current Mode. Example: with mode 510
			// and rates_1 = 3, InnerMode becomes 1003. Other modes leave both InnerMode and
			// IsGuidedInVTOL unchanged.
			if ((int)CopterType == 202)
			{
				if ((int)Mode == 510)
				{
					InnerMode = (InnerMode)(packet.rates_1 + 1000);
				}
				else if ((int)Mode == 515)
				{
					IsGuidedInVTOL = ((uint)packet.rates_1 == 1);
				}
			}
			if (CopterType != copterType)
			{
				ReinitSensorInstalledState();
			}
		}
	}
}
