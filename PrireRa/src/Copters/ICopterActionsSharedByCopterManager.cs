/*
 * Flight actions that a single copter and the copter manager both expose, so callers can direct
 * either one the same way. The channel and mobile-control overloads take every channel as an
 * optional nullable argument. StopEmergencyHover is the only synchronous member, and TakeOffAsync
 * is the only one that returns a bool result, with its altitude defaulting to 10.
 */
namespace PrireRa.Copters
{
    using System.Threading.Tasks;

    public interface ICopterActionsSharedByCopterManager
    {
        Task AutoAsync();
        Task ConnectAsync();
        Task DisconnectAsync();
        Task FloatAsync();
        Task FlyToAsync(double lat, double lng);
        Task FlyToAsync(double lat, double lng, float alt);
        Task HoverAsync();
        Task LandAsync();
        Task LockAsync();
        Task ReturnToLaunchAsync();
        Task SetChannelsAsync(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null, ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null, ushort? ch9 = null, ushort? ch10 = null, ushort? ch11 = null, ushort? ch12 = null, ushort? ch13 = null, ushort? ch14 = null, ushort? ch15 = null, ushort? ch16 = null);
        Task SetMobileControlAsync(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null, ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null, float? yaw = null);
        Task StartEmergencyHoverAsync();
        void StopEmergencyHover();
        Task<bool> TakeOffAsync(float alt = 10f);
        Task UnlockAsync();
    }
}
