using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace PrireRa.Protocols
{
    /// <summary>
    /// The MAVLink 1 message set that the SDK speaks: message structs (payloads in wire order),
    /// enums, message ids and the CRC-extra tables. Standard messages take the ids, layouts and
    /// CRC extras of the public MAVLink definitions; the vendor's own messages keep the ids that
    /// the code names, and their CRC extra follows the MAVLink rule from the struct's name and
    /// fields.
    /// </summary>
    public static partial class MAVLink
    {
        /// <summary>
        /// The start byte of a frame.
        /// </summary>
        public enum MAVLINK_STX : byte
        {
            MAVLINK_STX_MAVLINK1 = 0xFE,
        }

        /// <summary>
        /// Message ids, as bytes so that they can be passed where a message id is expected.
        /// </summary>
        public static class MAVLINK_MSG_ID
        {
            public const byte HEARTBEAT = 0;
            public const byte SYS_STATUS = 1;
            public const byte SET_MODE = 11;
            public const byte PARAM_REQUEST_READ = 20;
            public const byte PARAM_REQUEST_LIST = 21;
            public const byte PARAM_VALUE = 22;
            public const byte PARAM_SET = 23;
            public const byte RAW_IMU = 27;
            public const byte ATTITUDE = 30;
            public const byte GLOBAL_POSITION_INT = 33;
            public const byte MISSION_ITEM = 39;
            public const byte MISSION_REQUEST = 40;
            public const byte MISSION_SET_CURRENT = 41;
            public const byte MISSION_REQUEST_LIST = 43;
            public const byte MISSION_COUNT = 44;
            public const byte MISSION_ACK = 47;
            public const byte MISSION_REQUEST_INT = 51;
            public const byte REQUEST_DATA_STREAM = 66;
            public const byte MISSION_ITEM_INT = 73;
            public const byte VFR_HUD = 74;
            public const byte COMMAND_LONG = 76;
            public const byte ENCAPSULATED_DATA = 131;
            public const byte AHRS = 163;
            public const byte RALLY_POINT = 175;
            public const byte CAMERA_UPSTREAM_INFO = 181;
            public const byte EXTRA1 = 212;
        }

        /// <summary>
        /// Message ids of the mission transfer, as PrireraCopter sorts incoming mission data.
        /// </summary>
        public enum MSG_ID : byte
        {
            MISSION_ITEM = 39,
            MISSION_COUNT = 44,
            FENCE_POINT = 160,
            RALLY_POINT = 175,
        }

        /// <summary>
        /// The message type of each id: MAVLINK_MESSAGE_INFO[id].
        /// </summary>
        public static readonly Type[] MAVLINK_MESSAGE_INFO = new Type[256];

        /// <summary>
        /// Older layouts of a message and the id they are sent under.
        /// </summary>
        public static readonly Dictionary<Type, byte> MAVLINK_MESSAGE_INFO_OLD = new Dictionary<Type, byte>
        {
            { typeof(mavlink_vfr_hud_old_t), MAVLINK_MSG_ID.VFR_HUD },
            { typeof(mavlink_rc_channels_old_override_t), 70 },
            { typeof(mavlink_servo_output_raw_t_old), 36 },
        };

        /// <summary>
        /// The CRC extra of each message id, for flight controllers of the new architecture.
        /// </summary>
        public static readonly byte[] MAVLINK_MESSAGE_CRCS = new byte[256];

        /// <summary>
        /// The CRC extra of each message id for older flight controllers: the same as
        /// MAVLINK_MESSAGE_CRCS, except where MAVLINK_MESSAGE_INFO_OLD holds an older layout.
        /// </summary>
        public static readonly byte[] MAVLINK_MESSAGE_OLD_CRCS;

        /// <summary>
        /// CRC extras of the public MAVLink definitions, by message type.
        /// </summary>
        private static readonly Dictionary<Type, byte> StandardCrcExtras = new Dictionary<Type, byte>
        {
            { typeof(mavlink_heartbeat_t), 50 },
            { typeof(mavlink_sys_status_t), 124 },
            { typeof(mavlink_set_mode_t), 89 },
            { typeof(mavlink_param_request_read_t), 214 },
            { typeof(mavlink_param_request_list_t), 159 },
            { typeof(mavlink_param_value_t), 220 },
            { typeof(mavlink_param_set_t), 168 },
            { typeof(mavlink_gps_raw_int_t), 24 },
            { typeof(mavlink_raw_imu_t), 144 },
            { typeof(mavlink_attitude_t), 39 },
            { typeof(mavlink_global_position_int_t), 104 },
            { typeof(mavlink_rc_channels_raw_t), 244 },
            { typeof(mavlink_mission_item_t), 254 },
            { typeof(mavlink_mission_request_t), 230 },
            { typeof(mavlink_mission_set_current_t), 28 },
            { typeof(mavlink_mission_request_list_t), 132 },
            { typeof(mavlink_mission_count_t), 221 },
            { typeof(mavlink_mission_ack_t), 153 },
            { typeof(mavlink_mission_request_int_t), 196 },
            { typeof(mavlink_nav_controller_output_t), 183 },
            { typeof(mavlink_request_data_stream_t), 148 },
            { typeof(mavlink_rc_channels_old_override_t), 124 },
            { typeof(mavlink_mission_item_int_t), 38 },
            { typeof(mavlink_vfr_hud_old_t), 20 },
            { typeof(mavlink_command_long_t), 152 },
            { typeof(mavlink_command_ack_t), 143 },
            { typeof(mavlink_scaled_imu2_t), 76 },
            { typeof(mavlink_log_request_list_t), 128 },
            { typeof(mavlink_log_entry_t), 56 },
            { typeof(mavlink_log_request_data_t), 116 },
            { typeof(mavlink_log_data_t), 134 },
            { typeof(mavlink_log_request_end_t), 203 },
            { typeof(mavlink_encapsulated_data_t), 223 },
            { typeof(mavlink_sensor_offsets_t), 134 },
            { typeof(mavlink_meminfo_t), 208 },
            { typeof(mavlink_fence_point_t), 78 },
            { typeof(mavlink_radio_t), 21 },
            { typeof(mavlink_rally_point_t), 138 },
            { typeof(mavlink_statustext_t), 83 },
            { typeof(mavlink_servo_output_raw_t), 222 },
            { typeof(mavlink_mission_current_t), 28 },
            { typeof(mavlink_gps_inject_data_t), 250 },
            { typeof(mavlink_gps2_raw_t), 87 },
            { typeof(mavlink_hwstatus_t), 21 },
            { typeof(mavlink_home_position_t), 104 },
        };

        static MAVLink()
        {
            foreach (var type in typeof(MAVLink).GetNestedTypes())
            {
                var id = type.GetField("MAVLINK_MSG_ID", BindingFlags.Public | BindingFlags.Static);
                if (id != null && id.IsLiteral)
                {
                    MAVLINK_MESSAGE_INFO[(byte)id.GetRawConstantValue()] = type;
                }
            }
            // A message sent under two ids: the id depends on the flight controller generation.
            MAVLINK_MESSAGE_INFO[210] = typeof(mavlink_landgear_cmd_t);
            for (int i = 0; i < 256; i++)
            {
                if (MAVLINK_MESSAGE_INFO[i] != null)
                {
                    MAVLINK_MESSAGE_CRCS[i] = CrcExtraOf(MAVLINK_MESSAGE_INFO[i]);
                }
            }
            MAVLINK_MESSAGE_OLD_CRCS = (byte[])MAVLINK_MESSAGE_CRCS.Clone();
            foreach (var old in MAVLINK_MESSAGE_INFO_OLD)
            {
                MAVLINK_MESSAGE_OLD_CRCS[old.Value] = CrcExtraOf(old.Key);
            }
        }

        /// <summary>
        /// The message id of a message type: its place in MAVLINK_MESSAGE_INFO, else the id of
        /// its older layout.
        /// </summary>
        internal static uint GetMessageId(Type type)
        {
            int id = Array.IndexOf(MAVLINK_MESSAGE_INFO, type);
            if (id >= 0)
            {
                return (uint)id;
            }
            if (MAVLINK_MESSAGE_INFO_OLD.TryGetValue(type, out byte oldId))
            {
                return oldId;
            }
            throw new ArgumentException("No MAVLink message id for " + type.Name);
        }

        /// <summary>
        /// The CRC extra of a message type: the public value for a standard message, else the
        /// MAVLink rule over the message name and its fields in wire order (type name, field name,
        /// and the array length of an array field).
        /// </summary>
        internal static byte CrcExtraOf(Type type)
        {
            if (StandardCrcExtras.TryGetValue(type, out byte standard))
            {
                return standard;
            }
            string name = type.Name;
            if (name.StartsWith("mavlink_"))
            {
                name = name.Substring("mavlink_".Length);
            }
            if (name.EndsWith("_t"))
            {
                name = name.Substring(0, name.Length - 2);
            }
            ushort crc = MavlinkCRC.crc_accumulate_str(name.ToUpperInvariant() + " ", 0xffff);
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .OrderBy(f => (long)Marshal.OffsetOf(type, f.Name)))
            {
                Type fieldType = field.FieldType;
                bool isArray = fieldType.IsArray || fieldType == typeof(string);
                if (fieldType.IsArray)
                {
                    fieldType = fieldType.GetElementType();
                }
                crc = MavlinkCRC.crc_accumulate_str(WireTypeName(fieldType) + " ", crc);
                crc = MavlinkCRC.crc_accumulate_str(field.Name + " ", crc);
                if (isArray)
                {
                    crc = MavlinkCRC.crc_accumulate((byte)field.GetCustomAttribute<MarshalAsAttribute>().SizeConst, crc);
                }
            }
            return (byte)((crc & 0xFF) ^ (crc >> 8));
        }

        private static string WireTypeName(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte: return "uint8_t";
                case TypeCode.SByte: return "int8_t";
                case TypeCode.UInt16: return "uint16_t";
                case TypeCode.Int16: return "int16_t";
                case TypeCode.UInt32: return "uint32_t";
                case TypeCode.Int32: return "int32_t";
                case TypeCode.UInt64: return "uint64_t";
                case TypeCode.Int64: return "int64_t";
                case TypeCode.Single: return "float";
                case TypeCode.Double: return "double";
                case TypeCode.String: return "char";
                default: throw new ArgumentException("No MAVLink wire type for " + type.Name);
            }
        }
    }
}
