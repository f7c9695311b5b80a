namespace PrireRa.Copters
{
    using System.Threading.Tasks;

    /// <summary>
    /// These actions are shared so a manager can apply them across its copters.
    /// </summary>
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
        /// <summary>
        /// Each channel is optional, and null leaves that channel unspecified.
        /// </summary>
        Task SetChannelsAsync(ushort? ch1 = new ushort?(), ushort? ch2 = new ushort?(), ushort? ch3 = new ushort?(), ushort? ch4 = new ushort?(), ushort? ch5 = new ushort?(), ushort? ch6 = new ushort?(), ushort? ch7 = new ushort?(), ushort? ch8 = new ushort?(), ushort? ch9 = new ushort?(), ushort? ch10 = new ushort?(), ushort? ch11 = new ushort?(), ushort? ch12 = new ushort?(), ushort? ch13 = new ushort?(), ushort? ch14 = new ushort?(), ushort? ch15 = new ushort?(), ushort? ch16 = new ushort?());
        Task SetMobileControlAsync(ushort? ch1 = new ushort?(), ushort? ch2 = new ushort?(), ushort? ch3 = new ushort?(), ushort? ch4 = new ushort?(), ushort? ch5 = new ushort?(), ushort? ch6 = new ushort?(), ushort? ch7 = new ushort?(), ushort? ch8 = new ushort?(), float? yaw = new float?());
        Task StartEmergencyHoverAsync();
        void StopEmergencyHover();
        /// <summary>
        /// The default takeoff altitude is 10.
        /// </summary>
        Task<bool> TakeOffAsync(float alt = 10f);
        Task UnlockAsync();
    }
}
