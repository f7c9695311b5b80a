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
    }

    /// <summary>
    /// The sub-mode inside a flight mode; None when the controller reports none.
    /// </summary>
    public enum InnerMode
    {
        None = -1,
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
    }

    /// <summary>
    /// The device that steers the copter.
    /// </summary>
    public interface IAvatarSource
    {
        AvatarMode AvatarMode { get; }
    }

    public enum CameraResponseType : byte
    {
    }

    public enum CameraStatusType : byte
    {
    }
}
