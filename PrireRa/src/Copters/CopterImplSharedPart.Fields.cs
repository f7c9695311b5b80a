using PrireRa.Logging;
using System;

namespace PrireRa.Copters
{
    /// <summary>
    /// Backing fields of the properties and events that have no plain field elsewhere.
    /// </summary>
    public abstract partial class CopterImplSharedPart
    {
        private ILogger yc;
        private object yd;
        private ushort? ye;
        private byte yf;
        private ushort _channelMidValue;
        private ushort _channelMaxValue;
        private ushort _channelMinValue;
        private EventHandler yv;
        private static readonly TimeSpan _intervalUpdateFlightData = TimeSpan.FromSeconds(0.5);
        private static readonly TimeSpan _intervalToRaiseAltitudeChanged = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Whether the last channel setting reached the flight controller.
        /// </summary>
        protected bool IsSetChannelValidOnLastSetting { get; set; }
    }
}
