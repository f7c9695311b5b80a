namespace PrireRa.Copters
{
    using System;
    using System.Threading;

    /// <summary>
    /// How the link to the flight controller frames its packets: Standard frames start with 25,
    /// Mavlink2 frames with 254.
    /// </summary>
    public enum AdaptationType
    {
        Standard,
        Mavlink2
    }

    /// <summary>
    /// The second parameter of TELL_COPTER: what the copter is told to do.
    /// </summary>
    public enum TellCopterOperation
    {
    }

    /// <summary>
    /// The steps of an engine ignition.
    /// </summary>
    public enum IgnitionSteps
    {
        Interrupt
    }

    /// <summary>
    /// The vendor's hover commands.
    /// </summary>
    public enum EHHoverCommand
    {
    }

    /// <summary>
    /// The outcome of a camera command.
    /// </summary>
    public enum DoCameraCommandResult
    {
        Ok,
        Success,
        Failed,
        CommandTimeout
    }

    /// <summary>
    /// Commands of the newer camera protocol.
    /// </summary>
    public enum NewCameraCommand
    {
        SystemReset,
        PowerDown,
        Photo,
        StartRecording,
        StopRecording,
        RequestState,
        RequestState1,
        RequestStateBySequence,
        RequestStateBySequence1,
        RequestSDCardState
    }

    /// <summary>
    /// One log on the flight controller, as LOG_ENTRY describes it; Offset is the download
    /// progress in bytes.
    /// </summary>
    public class LogFileListItem
    {
        public ushort Id { get; set; }

        public uint timeUtc { get; set; }

        public DateTime TimeUtc { get; set; }

        public ushort LastLogNum { get; set; }

        public ushort NumOflogs { get; set; }

        public uint Size { get; set; }

        public uint Offset { get; set; }

        public uint Bps { get; set; }
    }

    /// <summary>
    /// The hovering and moving modes of the vendor's control command: the hovering mode goes in the
    /// upper 16 bits of its parameter, the moving mode in the lower 16.
    /// </summary>
    public static class EHMode
    {
        public enum HoveringMode
        {
            Fixed_point,
        }

        public enum MovingMode
        {
            Manual,
        }
    }

    /// <summary>
    /// The operations whose failures EHCopter reports through OnException.
    /// </summary>
    public enum CopterBatchOperationType
    {
        LandingGear
    }

    /// <summary>
    /// A landing-gear command that was not confirmed and is sent again.
    /// </summary>
    public class DoLandGearRetryException : Exception
    {
        public static readonly DoLandGearRetryException Instance = new DoLandGearRetryException();

        private DoLandGearRetryException()
            : base("The landing gear did not confirm the command; it is sent again.")
        {
        }
    }

    /// <summary>
    /// Reads bit fields out of the error words the battery management system reports.
    /// </summary>
    internal static class GetBitValueHelper
    {
        /// <summary>
        /// The bit at the given position, or with twoBits the two-bit field that starts there.
        /// </summary>
        public static ulong GetBitsAsUlong(ulong value, int position, bool twoBits = false)
        {
            return (value >> position) & (twoBits ? 3UL : 1UL);
        }
    }
}
