/*
 * Every action a single copter supports: the shared flight actions and mission actions it
 * inherits, plus following a target, telemetry stream requests, parameter reads and writes,
 * reboot, pairing, file and socket transfer steps, camera commands and low-power return control.
 * The desired channel and yaw properties are nullable, so an unset value stays distinct from zero.
 */
namespace PrireRa.Copters
{
    using System;
    using System.Threading.Tasks;

    public interface ICopterActions : ICopterActionsSharedByCopterManager, ICopterMissionActions
    {
        Task CircleAsync();
        Task FollowAsync(IVisibleStatus target, bool keepYawDifference = false, bool keepFacingTarget = true, bool keep3DRelativeLocations = false);
        Task GetCopterDataAsync();
        Task StopAllCopterDataAsync();
        Task RequestSpecialDataAsync(byte datastreamid, byte rate);
        Task<float> GetParamAsync(string paramName, int millisecondsTimeout = -1);
        Task RebootAsync(bool bootloaderMode = false);
        /// <summary>
        /// These parameterless overloads sit beside the inherited ones that take optional channel
        /// values. A call with no arguments binds here, because C# prefers a candidate that needs
        /// no default arguments filled in.
        /// </summary>
        Task SetChannelsAsync();
        Task SetMobileControlAsync();
        Task SetParamAsync(string paramName, float value, int millisecondsTimeout = -1);
        Task StartPairingAsync();
        Task StopPairingAsync();

        Task SendFileInfoAsync(float filetype, float operatecode, float packetnumber, float filesizelow, float filesizehigh, float crcLow, float crcHigh);
        Task SendFileTransModeAsync(float filetransmode);
        Task SendSocketInfoAsync(
            UInt16 min_packet_num, UInt16 max_packet_num, UInt16 last_max_seq, byte packet_count, byte check_result);
        Task CheckSocketInfoAsync();
        Task SendEncapsulatedDataAsync(UInt16 seqnr, byte[] data);
        Task GetSeatsInfoAsync();
        Task DoCameraAsync(byte seq, CameraCommand command, byte ack = 1, byte length = 2, Byte[] data = null);
        Task InterruptLowPowerReturn();
        Task RecoverLowPowerReturn();

        ushort? DesiredChannel1 { get; set; }
        ushort? DesiredChannel2 { get; set; }
        ushort? DesiredChannel3 { get; set; }
        ushort? DesiredChannel4 { get; set; }
        ushort? DesiredChannel5 { get; set; }
        ushort? DesiredChannel6 { get; set; }
        ushort? DesiredChannel7 { get; set; }
        ushort? DesiredChannel8 { get; set; }

        float? DesiredYaw { get; set; }
        bool IsEmergencyHoverActive { get; }
    }
}
