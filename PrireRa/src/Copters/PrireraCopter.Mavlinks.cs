/*
 * Builds camera gimbal commands and sends them as encapsulated data, and decodes incoming attitude
 * packets into degrees before raising the data-stream event.
 */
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
        public async Task DoNewCameraCommandAsync(byte seq, byte[] data)
        {
            mavlink_gimbal_info_t data2 = new mavlink_gimbal_info_t();

            // A 15-byte payload is a full command: it skips bytes 0–1, reads the type at 2, an
            // 8-byte timestamp at 3–10 and a 2-byte record time at 11–12, then the operation type
            // and its parameter. Any other length sends only the type. Fewer than 3 bytes throws.
            if (data.Length == 15)
            {
                data2.cmd = 5;
                data2.type = data[2];
                data2.timestamp = BitConverter.ToUInt64(data, 3);
                data2.record_time = BitConverter.ToUInt16(data, 11);
                data2.operation_type = data[13];
                data2.operation_param1 = data[14];
            }
            else
            {
                data2.cmd = 6;
                data2.type = data[2];
            }
            byte[] param1 = MavlinkUtil.StructureToByteArray(data2);
          
            await DoSetCAMCALibrationAsync(comm_channel_t.COMM_CHANNEL_GCS_TO_GPD_GENERAL2, seq, param1);
        }

        /// <summary>
        /// Forwards data on a comm channel as ENCAPSULATED_DATA: the channel is the high byte of
        /// seqnr and seq the low byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task DoSetCAMCALibrationAsync(comm_channel_t channel, byte seq, byte[] data)
        {
            // Example: a channel valued 3 with seq 7 gives 0x0307, which is 775.
            return SendEncapsulatedData((ushort)((byte)channel << 8 | seq), data);
        }
       
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeAttitudePacket(byte[] buffer)
        {
            // The struct is read from offset 6, just past the MAVLink v1 header, whose byte at
            // index 5 is the message ID passed on below. 57.29578 is 180/π, which turns radians
            // into degrees.
            mavlink_attitude_t attitude = MavlinkUtil.ByteArrayToStructure<mavlink_attitude_t>(buffer, 6);
            this.roll = attitude.roll * 57.29578f;
            this.pitch = attitude.pitch * 57.29578f;
            this.yaw = attitude.yaw * 57.29578f;
            this.timebootms = attitude.time_boot_ms;
            this.RaiseReceiveDataStreamEventOnUIThread(buffer[5]);
        }
    }

}
