/*
 * Event argument types that carry copter data to event handlers: a target position, a raw CAN
 * frame from the CCU, one external-sensor reading and a set of obstacle distances. The first two
 * are immutable and get their values once, in the constructor. The last two expose settable
 * properties, so whoever raises the event fills them in one by one.
 */
using System;

namespace PrireRa.Models
{
    public class TargetPositionEventArgs : EventArgs
    {
        public TargetPositionEventArgs(float latitude, float longitude, float altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public float Latitude { get; }
        public float Longitude { get; }
        public float Altitude { get; }
    }

    /// <summary>
    /// A CAN frame from the CCU: its payload, the payload's length and the CAN id.
    /// </summary>
    public class CCUDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Data is kept by reference, not copied, so a caller that later reuses the same buffer
        /// changes what handlers see. Length arrives as its own byte, and nothing here relates it
        /// to Data.Length.
        /// </summary>
        public CCUDataReceivedEventArgs(byte[] data, byte length, uint canId)
        {
            Data = data;
            Length = length;
            CanId = canId;
        }

        public byte[] Data { get; }
        public byte Length { get; }
        public uint CanId { get; }
    }

    /// <summary>
    /// One reading of an external sensor.
    /// </summary>
    public class ExtSensorData : EventArgs
    {
        /// <summary>
        /// Holds the same nine values as mavlink_ext_sensor_msg_t: four floats, a double, a frame
        /// index, and the type, index and health bytes.
        /// </summary>
        public byte SensorType { get; set; }
        public byte SensorIndex { get; set; }
        public byte SensorHealth { get; set; }
        public float Data1 { get; set; }
        public float Data2 { get; set; }
        public float Data3 { get; set; }
        public float Data4 { get; set; }
        public ushort FrameIndex { get; set; }
        public double DData { get; set; }
    }

    /// <summary>
    /// The distances to obstacles around the copter.
    /// </summary>
    public class ObstaclesDistance : EventArgs
    {
        public byte SensorType { get; set; }
        public byte SensorHealth { get; set; }
        /// <summary>
        /// Each distance is an unsigned 16-bit value from 0 to 65535, matching the ushort fields of
        /// mavlink_obstacles_distance_t.
        /// </summary>
        public ushort FrontDistance { get; set; }
        public ushort LeftFrontDistance { get; set; }
        public ushort LeftDistance { get; set; }
        public ushort LeftBackDistance { get; set; }
        public ushort RightFrontDistance { get; set; }
        public ushort RightDistance { get; set; }
        public ushort RightBackDistance { get; set; }
    }
}
