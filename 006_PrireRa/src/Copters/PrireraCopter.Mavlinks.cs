using System;
using System.Threading.Tasks;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Protocols;
using System.Runtime.CompilerServices;


namespace PrireRa.Copters
{
    public partial class PrireraCopter
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeAttitudePacket(byte[] buffer)
        {
            // The attitude payload starts at byte 6 of the buffer, after the header, and buffer[5]
            // is passed on as the message id.
            mavlink_attitude_t attitude = MavlinkUtil.ByteArrayToStructure<mavlink_attitude_t>(buffer, 6);
            // 57.29578 is 180/π and converts radians to degrees, so 1.0 rad becomes about 57.3°.
            this.roll = attitude.roll * 57.29578f;
            this.pitch = attitude.pitch * 57.29578f;
            this.yaw = attitude.yaw * 57.29578f;
            this.timebootms = attitude.time_boot_ms;
            this.RaiseReceiveDataStreamEventOnUIThread(buffer[5]);
        }
    }

}
