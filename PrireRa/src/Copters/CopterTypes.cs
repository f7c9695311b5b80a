/*
 * Declares the shared enumerations and plain structs for copter status, failsafes, flight modes,
 * mission reading and writing, file sending and socket address layouts. There is no logic here;
 * the values are what other code compares against, casts to, or combines as bit sets. Enums marked
 * as flags use one distinct bit per member so that several conditions fit in one integer. The
 * state and trigger enums come in pairs, and each state enum starts with Off at zero.
 */
using System;
using TaskTools.Attributes;

namespace PrireRa.Copters
{
	public enum ArmStateType
	{
		Disarm,
		Armed,
		Arming
	}

	public enum MasterSwitchType
	{
		MASTER_SWITCH_NONE,
		MASTER_SWITCH_NOT_ALIVE,
		MASTER_SWITCH_VOTE_FAIL,
		MASTER_SWITCH_ALL_NOT_ALIVE,
		MASTER_SWITCH_NO_MASTER_ACTIVE,
		MASTER_SWITCH_MULTI_MASTER,
		MASTER_SWITCH_FORCE_SWITCH
	}

	/// <summary>
	/// Each member is a single bit, so reasons combine by OR: SH together with SATS gives 0x11.
	/// </summary>
	[Flags]
	public enum HotBackupVoteReasonType
	{
		HBU_VOTE_SH_BITINDEX = 0x1,
		HBU_VOTE_CAN_ERR_BITINDEX = 0x2,
		HBU_VOTE_AID_BITINDEX = 0x4,
		HBU_VOTE_EKFSC_BITINDEX = 0x8,
		HBU_VOTE_SATS_BITINDEX = 0x10,
		HBU_VOTE_ROLLPITCH_BITINDEX = 0x20,
		HBU_VOTE_YAW_BITINDEX = 0x40,
		HBU_VOTE_BMS_BITINDEX = 0x80
	}

	/// <summary>
	/// Same names but numbered 1 to 8 in sequence, not as bits: BMS here is 8, which is the EKFSC
	/// bit in the flags version, so values must not be cast between the two types.
	/// </summary>
	public enum HotBackupVoteReasonType2
	{
		HBU_VOTE_SH_BITINDEX = 1,
		HBU_VOTE_CAN_ERR_BITINDEX,
		HBU_VOTE_AID_BITINDEX,
		HBU_VOTE_EKFSC_BITINDEX,
		HBU_VOTE_SATS_BITINDEX,
		HBU_VOTE_ROLLPITCH_BITINDEX,
		HBU_VOTE_YAW_BITINDEX,
		HBU_VOTE_BMS_BITINDEX
	}

	public enum LandGearStatus
	{
		Unknown,
		ReceivedAndDoing,
		Opened,
		Closed
	}

	/// <summary>
	/// Stored as a byte and declared out of numeric order; Open is 0, the enum's default, so an
	/// unassigned command reads as Open.
	/// </summary>
	public enum LandGearCommand : byte
	{
		RequestStatus = 250,
		Open = 0,
		Close = 120
	}
}
namespace PrireRa.FileTransfer
{
	internal enum FileSendingState
	{
		Off,
		SendingFileInfo,
		SendingTransMode,
		SendingSocketInfo,
		SendingData,
		CheckingSeatsInfo,
		Renaming,
		CheckingFailReason,
		SendingUseFileCommand,
		SendingOTAFileInfo,
		SendingOTAFileSize,
		SendingOTASNCode
	}

	internal enum FileSendingTrigger
	{
		SendFileInfo,
		SendTransMode,
		SendSocketInfo,
		SendData,
		CheckSeatsInfo,
		Rename,
		SendUseFileCommand,
		Succeed,
		CheckFailReason,
		Fail,
		Cancel,
		SendOTAFileInfo,
		SendOTAFileSize,
		SendOTASNCode
	}

	internal enum MAV_RESULT
	{
		MAV_RESULT_ACCEPTED,
		MAV_RESULT_TEMPORARILY_REJECTED,
		MAV_RESULT_DENIED,
		MAV_RESULT_UNSUPPORTED,
		MAV_RESULT_FAILED,
		MAV_RESULT_ENUM_END
	}
}
namespace OpenSSL.Core
{
	/// <summary>
	/// Four separate bytes in declaration order, so a struct's default sequential layout keeps the
	/// address bytes in that order.
	/// </summary>
	public struct In_Addr
	{
		public byte s_b1;
		public byte s_b2;
		public byte s_b3;
		public byte s_b4;
	}

	public struct SockAddr
	{
		public ushort sa_family;
	}

	public struct SockAddr_In
	{
		public short sin_family;
		public ushort sin_port;
		public In_Addr sin_addr;
	}
}
namespace PrireRa.Copters
{
	/// <summary>
	/// Numbers have gaps at 9, 13 and 23, and members without a display text have no label
	/// attribute to look up.
	/// </summary>
	internal enum Ac2modesForFixedWing
	{
		[DisplayText("MANUAL")]
		MANUAL = 0,
		[DisplayText("CIRCLE")]
		CIRCLE = 1,
		[DisplayText("STABILIZE")]
		STABILIZE = 2,
		[DisplayText("TRAINING")]
		TRAINING = 3,
		[DisplayText("ACRO")]
		ACRO = 4,
		[DisplayText("FBWA")]
		FBWA = 5,
		[DisplayText("FBWB")]
		FBWB = 6,
		[DisplayText("CRUISE")]
		CRUISE = 7,
		[DisplayText("POS HOLD")]
		POSITION = 8,
		[DisplayText("AUTO")]
		AUTO = 10,
		[DisplayText("RTL")]
		RTL = 11,
		[DisplayText("LOITER")]
		LOITER = 12,
		AVOID_ADSB = 14,
		[DisplayText("GUIDED")]
		GUIDED = 15,
		INITIALISING = 16,
		QSTABILIZE = 17,
		QHOVER = 18,
		QLOITER = 19,
		QLAND = 20,
		QRTL = 21,
		GROUND_RUN = 22,
		QTAKEOFF = 24
	}
}
namespace PrireRa.Copters
{
	/// <summary>
	/// The sixteen nonzero members cover every bit of the ushort from 0x1 to 0x8000, so a value
	/// with all of them set is 0xFFFF.
	/// </summary>
	[Flags]
	public enum FailSafeType : ushort
	{
		None = 0x0,
		RadioLost = 0x1,
		BatteryExhausted = 0x2,
		GCSLost = 0x4,
		TerrainError = 0x8,
		TimeToReturn = 0x10,
		TimerToLand = 0x20,
		BMSError = 0x40,
		CANError = 0x80,
		ReachedElectricFence = 0x100,
		EKFError = 0x200,
		RadarError = 0x400,
		MotorError = 0x800,
		BatteryConnectionError = 0x1000,
		VibranceError = 0x2000,
		OutputDiffLow = 0x4000,
		OutputDiffHigh = 0x8000
	}
}
namespace PrireRa.Copters
{
	public enum RtlType
	{
		ReturnToTakeoff,
		ReturnToRally,
		ReturnNearby
	}

	[Flags]
	public enum FailSafeType2
	{
		UpperBoundTwo = 0x1,
		UpperBoundOne = 0x2,
		HotBackupSwitch = 0x4,
		LowGPS = 0x8,
		BmsGeneral = 0x10,
		VibranceHigh = 0x20,
		LostMotorAcritical = 0x40,
		LostMotorCritical = 0x80
	}

	/// <summary>
	/// Opened is 4 and Closed is 8, bits that do not overlap the 16 and 32 used by the fire channel
	/// states.
	/// </summary>
	public enum ThrottleStateType
	{
		Unknown,
		Opened = 4,
		Closed = 8
	}

	public enum FireChannelStateType
	{
		Unknown,
		Opened = 16,
		Closed = 32
	}
}
namespace PrireRa.Copters
{
	public enum AutoIgnitionType
	{
		Manual,
		AutoIgnition,
		SemiAutoIgnition
	}
}
namespace PrireRa.Copters
{
	/// <summary>
	/// The readable states and triggers work as a pair; Off, at zero, is also the default value.
	/// </summary>
	internal enum MissionReadingState
	{
		Off,
		ReadingMissionCount,
		ReadingMissionItem,
		WritingAck
	}

	internal enum MissionReadingTrigger
	{
		Start,
		ReceivedMissionCount,
		ReceivedMissionItem,
		GotAllMissions,
		Complete,
		Cancel,
		Timeout
	}
}
namespace PrireRa.Copters
{
	internal enum MissionWritingState
	{
		Off,
		WritingMissionCount,
		WritingMissionItem
	}

	internal enum MissionWritingTrigger
	{
		Start,
		ReceivedRequest,
		ReceivedAck,
		Cancel,
		Timeout,
		ConsiderSucceeded
	}
}
namespace MissionPlanner.Log
{
	public enum Firmwares
	{
		ArduPlane,
		ArduCopter2,
		ArduRover,
		Ateryx,
		ArduTracker
	}
}
