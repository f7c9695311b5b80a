/*
 * Decodes incoming protocol payloads into fields and events of the copter. It also defines the
 * event-argument classes, a 32-bit sensor flag wrapper and a per-vehicle state holder. Each
 * Analyze method reads a protocol struct from the buffer, passing 6 as the start position to
 * MavlinkUtil.ByteArrayToStructure. It may copy some fields into instance state shared with the
 * rest of the partial class. It then takes a local copy of the event delegate and, if anyone is
 * subscribed, invokes it through RunOnUIThread. Mavlink_Sensors gives each bit position of the
 * mask a name, and MAVState preallocates dictionaries and 256-slot packet arrays.
 */
using PrireRa.Protocols;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class PrireraCopter : UIOperationDispatcher
    {
        #region 私有
        /// <summary>
        /// Stores the socket statistics in instance fields before raising ReceiveSocketInfoEvent.
        /// The handler only receives the copter itself, so it must read these fields to get the new
        /// values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]

        private void AnalyzeSocketInfoPacket(byte[] buffer)
        {
            var obj = MavlinkUtil.ByteArrayToStructure<PrireRa.Protocols.MAVLink.mavlink_socket_info_t>(buffer, 6);


            // All five fields are written before the event is queued, so a handler never sees a
            // mix of old and new values from this method.
            min_packet_num = obj.min_packet_num;
            max_packet_num = obj.max_packet_num;

            last_max_seq = obj.last_max_seq;
            packet_count = obj.packet_count;
            check_result = obj.check_result;




            // Copying the delegate to a local first means that if the last subscriber detaches
            // between the null check and the call, the lambda still holds a non-null delegate.
            var handler = ReceiveSocketInfoEvent;
            if (handler != null)
            {
                this.RunOnUIThread(() => handler(this));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        private void AnalyzeSeatsInfoPacket(byte[] buffer)
        {

            // Seats data is read with the modified seats struct layout, and only its seats and
            // filled_seats values are kept.
            var obj = MavlinkUtil.ByteArrayToStructure<PrireRa.Protocols.MAVLink.mavlink_seats_info_t_modified>(buffer, 6);


            seats = obj.seats;
            filled_seats = obj.filled_seats;

            var handler = ReceiveSeatsInfoEvent;
            if (handler != null)
            {
                this.RunOnUIThread(() => handler(this));
            }
        }

        /// <summary>
        /// Records the camera downstream length, command, response and status, then raises
        /// ReceiveCameraDownStreamEvent with only the sender.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeCameraDownStreamPacket(byte[] buffer)
        {
            var obj = MavlinkUtil.ByteArrayToStructure<PrireRa.Protocols.MAVLink.mavlink_camera_downstream_info_t>(buffer, 6);

            cameralength = obj.length;

            cameracommand = obj.command;
            cameraresponse = obj.response;
            camerastatus = obj.status;
            // Any downstream camera packet marks the ball camera as present, and nothing in this
            // method clears the flag again.
            hasballcamera = true; 
            var handler = ReceiveCameraDownStreamEvent;
            if (handler != null)
            {
                this.RunOnUIThread(() => handler(this));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeCANProtocolPacket(byte[] buffer)
        {
            // The payload is decoded even when nobody listens. No instance state is updated, and
            // the whole struct is handed to subscribers inside CANDataRepliedEventArgs.
            var obj = MavlinkUtil.ByteArrayToStructure<PrireRa.Protocols.MAVLink.mavlink_ballcam_rpy_t>(buffer, 6);
                      
            var handler = CANDataReplied;
            if (handler != null)
            {
                this.RunOnUIThread(() => handler(this, new CANDataRepliedEventArgs { RpyStruct = obj }));
            }


        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AnalyzeBallCameraTransRpy(byte[] buffer)
        {
            // The transparent-channel reply is decoded and passed on field by field; nothing is
            // stored on the copter.
            var obj = MavlinkUtil.ByteArrayToStructure<PrireRa.Protocols.MAVLink.mavlink_ballcam_trans_rpy_t>(buffer, 6);
           
            var handler = ReceivedCameraTransReplyEvent;
            if ((handler != null))
            {
                // The struct's seq, id, data and len become Seq, ID, Data and DataLength; the data
                // value is passed through as the struct holds it.
                this.RunOnUIThread(() => handler(this, new CameraTransReplyEventArgs { Seq = obj.seq, ID = obj.id, Data = obj.data, DataLength = obj.len })

                );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        private void AnalyzeLandGearPacket(byte[] buffer)
        {
            // Translates the landing-gear command reply into a LandGearStatus before raising
            // RecievedLandGearEvent.
            var obj = MavlinkUtil.ByteArrayToStructure<PrireRa.Protocols.MAVLink.mavlink_landgear_cmd_t>(buffer, 6);

            var handler = RecievedLandGearEvent;
            if (handler != null)
            {
                var e = new LandGearEventArgs();
                // Only cmd 0 is recognised. Period 0 gives ReceivedAndDoing, 130 gives Closed and
                // 220 gives Opened. For example, cmd 0 with period 220 yields Opened. Any other
                // pair, such as cmd 1, leaves Status at the enum's zero default, and the event is
                // still raised.
                if (obj.cmd == 0 && obj.period == 0)
                {
                    e.Status = LandGearStatus.ReceivedAndDoing;
                }
                else if (obj.period == 130 && obj.cmd == 0)
                {
                    e.Status = LandGearStatus.Closed;
                }
                else if (obj.period == 220 && obj.cmd == 0)
                {
                    e.Status = LandGearStatus.Opened;
                }

                // The args object is built before queuing, so the lambda captures a status already
                // fixed for this packet.
                this.RunOnUIThread(() => handler(this, e));
            }
        }

        #endregion

        /// <summary>
        /// Carries a raw packet to subscribers. The constructor stores the given array reference,
        /// so later changes to that array are visible through Packet.
        /// </summary>
        public class PacketReceivedEventArgs : EventArgs
        {
            public PacketReceivedEventArgs(byte[] packet)
            {
                Packet = packet;
            }

            public byte[] Packet { get; set; }
        }
        #region 其他命令响应
        /// <summary>
        ///     收到命令响应的事件
        /// </summary>
        public class CommandAckEventArgs : EventArgs
        {
            /// <summary>
            /// Pairs the acknowledged command with the result the vehicle reported for it.
            /// </summary>
            public PrireRa.Protocols.MAVLink.MAV_CMD Command { get; set; }
            public PrireRa.Protocols.MAVLink.MAV_RESULT Result { get; set; }
        }
        /// <summary>
        ///     起落架状态
        /// </summary>
        public class LandGearEventArgs : EventArgs
        {
            public LandGearStatus Status { get; set; }
        }

        /// <summary>
        /// 系统状态
        /// </summary>
        public class SysStatusEventArgs : EventArgs
        {
            public byte StreamType { get; set; }
            public bool GPSBadHealth { get; set; }
            public bool GyroBadHealth { get; set; }
            public bool AccelBadHealth { get; set; }
            public bool CompassBadHealth { get; set; }
            public bool BarometerBadHealth { get; set; }
            /// <summary>
            /// Health and enable masks use the same bit layout, so a sensor is enabled but failing
            /// when its bit is set in SensorsEnable and clear in SensorsHealth.
            /// </summary>
            public Mavlink_Sensors SensorsHealth { get; set; }
            public Mavlink_Sensors SensorsEnable { get; set; }
            public ushort ErrorCount3 { get; set; }
            public ushort ErrorCount2 { get; set; }
            public ushort Drop_rate_comm { get; set; }
            
        }
        #endregion
        #region 对象
        /// <summary>
        /// Wraps a 32-bit sensor mask in which each named property reads or writes one bit index.
        /// Bits 20, 22 and 23 have no property, but they are still held and included in Value.
        /// </summary>
        public class Mavlink_Sensors
        {
            private readonly BitArray bitArray;

            public Mavlink_Sensors()
            {
                bitArray = new BitArray(32);
            }

            public Mavlink_Sensors(uint p)
            {
                bitArray = new BitArray(32);
                // A BitArray built from a one-element int array puts bit 0 of p at index 0. For
                // example, p = 5 (binary 101) sets Gyro and Compass. In the default unchecked
                // context the uint-to-int cast keeps the bit pattern, so bit 31 (VisNav2) is
                // preserved.
                bitArray = new BitArray(new[] { (int)p });
            }
            public bool Gyro
            {
                get { return bitArray[0]; }
                set { bitArray[0] = value; }
            }
            public bool Accelerometer
            {
                get { return bitArray[1]; }
                set { bitArray[1] = value; }
            }
            public bool Compass
            {
                get { return bitArray[2]; }
                set { bitArray[2] = value; }
            }
            public bool Barometer
            {
                get { return bitArray[3]; }
                set { bitArray[3] = value; }
            }
            public bool DifferentialPressure
            {
                get { return bitArray[4]; }
                set { bitArray[4] = value; }
            }
            public bool Gps
            {
                get { return bitArray[5]; }
                set { bitArray[5] = value; }
            }
            public bool OpticalFlow
            {
                get { return bitArray[6]; }
                set { bitArray[6] = value; }
            }
            public bool Unused7
            {
                get { return bitArray[7]; }
                set { bitArray[7] = value; }
            }
            public bool CanTakeOff
            {
                get { return bitArray[8]; }
                set { bitArray[8] = value; }
            }
            public bool MissionOK
            {
                get { return bitArray[9]; }
                set { bitArray[9] = value; }
            }
            public bool OnTheGround
            {
                get { return bitArray[10]; }
                set { bitArray[10] = value; }
            }
            public bool IsTakingOff
            {
                get { return bitArray[11]; }
                set { bitArray[11] = value; }
            }
            public bool ReturnFinished
            {
                get { return bitArray[12]; }
                set { bitArray[12] = value; }
            }
            public bool ReturnLanding
            {
                get { return bitArray[13]; }
                set { bitArray[13] = value; }
            }
            public bool XyPositionControl
            {
                get { return bitArray[14]; }
                set { bitArray[14] = value; }
            }
            public bool MotorControl
            {
                get { return bitArray[15]; }
                set { bitArray[15] = value; }
            }
            public bool RcReceiver
            {
                get { return bitArray[16]; }
                set { bitArray[16] = value; }
            }
            public bool Gyro2
            {
                get { return bitArray[17]; }
                set { bitArray[17] = value; }
            }
            public bool Accel2
            {
                get { return bitArray[18]; }
                set { bitArray[18] = value; }
            }
            public bool Mag2
            {
                get { return bitArray[19]; }
                set { bitArray[19] = value; }
            }
            public bool Ahrs
            {
                get { return bitArray[21]; }
                set { bitArray[21] = value; }
            }
            public bool DangerousCircle
            {
                get { return bitArray[24]; }
                set { bitArray[24] = value; }
            }
            public bool AltitudeDifferencial
            {
                get { return bitArray[25]; }
                set { bitArray[25] = value; }
            }
            public bool AltitudeStall
            {
                get { return bitArray[26]; }
                set { bitArray[26] = value; }
            }
            public bool LowbatteryReturn
            {
                get { return bitArray[27]; }
                set { bitArray[27] = value; }
            }
            public bool LowbatteryLand
            {
                get { return bitArray[28]; }
                set { bitArray[28] = value; }
            }
            public bool Mag4
            {
                get { return bitArray[29]; }
                set { bitArray[29] = value; }
            }
            public bool VisNav1
            {
                get { return bitArray[30]; }
                set { bitArray[30] = value; }
            }
            public bool VisNav2
            {
                get { return bitArray[31]; }
                set { bitArray[31] = value; }
            }

            /// <summary>
            /// Rebuilds the mask by copying the 32 bits back into one int, the reverse of the uint
            /// constructor. When bit 31 is set the result is negative; with only VisNav2 set it
            /// equals int.MinValue.
            /// </summary>
            public int Value
            {
                get
                {
                    var temp = new int[1];
                    bitArray.CopyTo(temp, 0);

                    return temp[0];
                }
            }
        }

        #endregion
        #region MAV STATE



        public partial class MAVState
        {
            /// <summary>
            /// Identity of the vehicle, starting at 0 until it is assigned.
            /// </summary>
            private byte sysid;
            private byte compid;
            /// <summary>
            /// Parameter values keyed by name, starting empty.
            /// </summary>
            private Dictionary<string, float> param;
            /// <summary>
            /// One slot per possible byte value; the inner arrays start null until a packet is
            /// stored.
            /// </summary>
            private byte[][] packets;
            /// <summary>
            /// Parallel to packets, with a count for each of the same 256 slots.
            /// </summary>
            private int[] packetSeenCount;
            private PrireRa.Protocols.MAVLink.MAV_TYPE apType;
            private PrireRa.Protocols.MAVLink.MAV_AUTOPILOT apName;

            // wps of the mav
            public Dictionary<int, PrireRa.Protocols.MAVLink.mavlink_mission_item_t> wps;
            // rallypoints of the mav
            public Dictionary<int, PrireRa.Protocols.MAVLink.mavlink_rally_point_t> rallypoints;
            // fence points of the mav
            public Dictionary<int, PrireRa.Protocols.MAVLink.mavlink_fence_point_t> fencepoints;
            // last set guided mode item
            public PrireRa.Protocols.MAVLink.mavlink_mission_item_t GuidedMode;
            /// <summary>
            /// Counter of received packets, reset to zero by the constructor and reachable from the
            /// rest of the assembly.
            /// </summary>
            internal int recvpacketcount;

            /// <summary>
            /// Creates empty waypoint, rally and fence dictionaries and sets both ids to zero. It
            /// allocates 256-entry packet and count arrays and marks the type and autopilot as
            /// GENERIC, so a new instance has no null collections.
            /// </summary>
            public MAVState()
            {
                wps = new Dictionary<int, PrireRa.Protocols.MAVLink.mavlink_mission_item_t>();
                rallypoints = new Dictionary<int, PrireRa.Protocols.MAVLink.mavlink_rally_point_t>();
                fencepoints = new Dictionary<int, PrireRa.Protocols.MAVLink.mavlink_fence_point_t>();
                Sysid = 0;
                Compid = 0;
                Param = new Dictionary<string, float>();

                // 0x100 gives 256 entries, matching the range of values a byte index can take.
                Packets = new byte[0x100][];
                Packetseencount = new int[0x100];
                Aptype = PrireRa.Protocols.MAVLink.MAV_TYPE.GENERIC;
                Apname = PrireRa.Protocols.MAVLink.MAV_AUTOPILOT.GENERIC;

                recvpacketcount = 0;
            }
            public byte Sysid
            {
                get { return sysid; }
                set { sysid = value; }
            }
        }
        #endregion
    }
}
