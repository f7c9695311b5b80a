namespace PrireRa.Copters
{
    /// <summary>
    /// The airframe family the flight controller reports.
    /// </summary>
    public enum ApType
    {
        Unknown,
        Polymax,
        FixedWing,
        Helicopter,
        Atitos,
        BattlelineDrone = 0,
        PassengerDrone = 1,
        LogisticsDrone = 2,
        ArduPilot = 3,
    }

    /// <summary>
    /// The sub-mode inside a flight mode; None when the controller reports none.
    /// </summary>
    public enum InnerMode
    {
        None = -1,
        SXT_POS_MODE_LOITER_T1 = 1,
        SXT_POS_MODE_LOITER_T2 = 2,
        SXT_POS_MODE_LOITER_T3 = 3,
        SXT_MODE_STABILIZE_LOITER_T1 = 101,
        SXT_MODE_ALT_LOITER_T1 = 201,
    }

    /// <summary>
    /// How the copter's avatar (the device that steers it) controls it.
    /// </summary>
    public enum AvatarMode
    {
        Free,
        Guided,
        Manual,
        FirstPerson,
        Landing,
        CirclingProhibition,
        AttitudeDeflection,
    }

    /// <summary>
    /// The device that steers the copter.
    /// </summary>
    public interface IAvatarSource
    {
        AvatarMode AvatarMode { get; }
        ushort Channel1 { get; }
        ushort Channel2 { get; }
        ushort Channel3 { get; }
        short Yaw { get; }
    }

    public static class CopterStateExtensions
    {
        /// <summary>
        /// True for the state that the avatar source steers (see GetDesiredStateFromAvatarMode).
        /// </summary>
        public static bool IsAvatar(this CopterState state) => state == CopterState.Flying;
    }

    public enum CameraResponseType : byte
    {
    }

    public enum CameraStatusType : byte
    {
        Normal,
        Init,
        ConnectError,
    }
}
