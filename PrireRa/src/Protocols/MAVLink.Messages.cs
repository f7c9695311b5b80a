/*
 * Declares MAVLink message payloads, both the standard ones and the vendor's own, as structs whose
 * byte layout the interop marshaller copies directly to and from a buffer. Every struct is
 * sequential with Pack = 1, so there is no padding: each field starts right after the previous one
 * and Marshal.SizeOf is the plain sum of the field sizes. That is why field order and field types
 * must not change. Fixed arrays and the one string get fixed slots through MarshalAs SizeConst.
 * Most structs name their id in MAVLINK_MSG_ID, and the vendor ids equal the matching
 * PrireRaMessageId members.
 */
using System.Runtime.InteropServices;

namespace PrireRa.Protocols
{
    public static partial class MAVLink
    {
        /// <summary>
        /// Marshalled size is 4 + 5 × 1 = 9 bytes. custom_mode comes first because the fields run
        /// from the widest type down to single bytes, which is the order MAVLink puts on the wire.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_heartbeat_t
        {
            public const byte MAVLINK_MSG_ID = 0;
            public uint custom_mode;
            public byte type;
            public byte autopilot;
            public byte base_mode;
            public byte system_status;
            public byte mavlink_version;
        }

        /// <summary>
        /// Has the same first nine bytes as mavlink_heartbeat_t, followed by an eight-byte extend
        /// slot, for 17 bytes in all. It defines no MAVLINK_MSG_ID of its own.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_heartbeat_t_extend
        {
            public uint custom_mode;
            public byte type;
            public byte autopilot;
            public byte base_mode;
            public byte system_status;
            public byte mavlink_version;
            /// <summary>
            /// ByValArray with SizeConst 8 reserves exactly eight bytes at offset 9. When a payload
            /// is read in, the marshaller creates an eight-element array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] extend;
        }

        /// <summary>
        /// Three uint bitmasks (12 bytes), nine 16-bit fields (18 bytes) and one byte make 31
        /// bytes. current_battery and errors_count4 are the only signed 16-bit fields, so only they
        /// can hold negative values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_sys_status_t
        {
            public const byte MAVLINK_MSG_ID = 1;
            public uint onboard_control_sensors_present;
            public uint onboard_control_sensors_enabled;
            public uint onboard_control_sensors_health;
            public ushort load;
            public ushort voltage_battery;
            public short current_battery;
            public ushort drop_rate_comm;
            public ushort errors_comm;
            public ushort errors_count1;
            public ushort errors_count2;
            public ushort errors_count3;
            public short errors_count4;
            public byte battery_remaining;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_set_mode_t
        {
            public const byte MAVLINK_MSG_ID = 11;
            public uint custom_mode;
            public byte target_system;
            public byte base_mode;
        }

        /// <summary>
        /// param_id is a fixed 16-byte slot of raw bytes, not a string. As in MAVLink, a
        /// 16-character name fills it with no terminating zero. Size is 2 + 1 + 1 + 16 = 20 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_param_request_read_t
        {
            public const byte MAVLINK_MSG_ID = 20;
            public short param_index;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] param_id;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_param_request_list_t
        {
            public const byte MAVLINK_MSG_ID = 21;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 25 bytes: value, count and index (8 bytes), the 16-byte param_id, and last param_type, a
        /// byte the same width as the MAV_PARAM_TYPE enum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_param_value_t
        {
            public const byte MAVLINK_MSG_ID = 22;
            public float param_value;
            public ushort param_count;
            public ushort param_index;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] param_id;
            public byte param_type;
        }

        /// <summary>
        /// 23 bytes. Like mavlink_param_value_t it puts the float value first and param_type last,
        /// with the two target bytes placed before the 16-byte name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_param_set_t
        {
            public const byte MAVLINK_MSG_ID = 23;
            public float param_value;
            public byte target_system;
            public byte target_component;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] param_id;
            public byte param_type;
        }

        /// <summary>
        /// 30 bytes. In MAVLink's convention lat and lon are degrees × 10^7 as integers, so 22.5°
        /// arrives as 225000000; any scaling happens where the struct is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_gps_raw_int_t
        {
            public const byte MAVLINK_MSG_ID = 24;
            public ulong time_usec;
            public int lat;
            public int lon;
            public int alt;
            public ushort eph;
            public ushort epv;
            public ushort vel;
            public ushort cog;
            public byte fix_type;
            public byte satellites_visible;
        }

        /// <summary>
        /// 26 bytes: an 8-byte timestamp, then nine signed 16-bit raw axes for acceleration, gyro
        /// and magnetometer, each in x, y, z order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_raw_imu_t
        {
            public const byte MAVLINK_MSG_ID = 27;
            public ulong time_usec;
            public short xacc;
            public short yacc;
            public short zacc;
            public short xgyro;
            public short ygyro;
            public short zgyro;
            public short xmag;
            public short ymag;
            public short zmag;
        }

        /// <summary>
        /// 28 bytes: a 4-byte boot time and six floats, angles before rates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_attitude_t
        {
            public const byte MAVLINK_MSG_ID = 30;
            public uint time_boot_ms;
            public float roll;
            public float pitch;
            public float yaw;
            public float rollspeed;
            public float pitchspeed;
            public float yawspeed;
        }

        /// <summary>
        /// 28 bytes. vx, vy and vz are signed so velocities can be negative, while hdg is unsigned.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_global_position_int_t
        {
            public const byte MAVLINK_MSG_ID = 33;
            public uint time_boot_ms;
            public int lat;
            public int lon;
            public int alt;
            public int relative_alt;
            public short vx;
            public short vy;
            public short vz;
            public ushort hdg;
        }

        /// <summary>
        /// 22 bytes: a 4-byte boot time, eight 16-bit channel values, then port and rssi.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_rc_channels_raw_t
        {
            public const byte MAVLINK_MSG_ID = 35;
            public uint time_boot_ms;
            public ushort chan1_raw;
            public ushort chan2_raw;
            public ushort chan3_raw;
            public ushort chan4_raw;
            public ushort chan5_raw;
            public ushort chan6_raw;
            public ushort chan7_raw;
            public ushort chan8_raw;
            public byte port;
            public byte rssi;
        }

        /// <summary>
        /// 37 bytes: seven floats (28), seq and command (4) and five bytes.
        /// mavlink_mission_item_int_t keeps this exact layout and size but makes x and y int, so
        /// the same eight bytes mean different things in the two structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_mission_item_t
        {
            public const byte MAVLINK_MSG_ID = 39;
            public float param1;
            public float param2;
            public float param3;
            public float param4;
            public float x;
            public float y;
            public float z;
            public ushort seq;
            /// <summary>
            /// command is a ushort so it can carry any MAV_CMD value, including ones above 255.
            /// </summary>
            public ushort command;
            public byte target_system;
            public byte target_component;
            public byte frame;
            public byte current;
            public byte autocontinue;
        }

        /// <summary>
        /// 4 bytes: the requested sequence number, then the target system and component.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_mission_request_t
        {
            public const byte MAVLINK_MSG_ID = 40;
            public ushort seq;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// Same 4-byte shape as mavlink_mission_request_t; only the id, 41, tells them apart.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_mission_set_current_t
        {
            public const byte MAVLINK_MSG_ID = 41;
            public ushort seq;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 2 bytes: just the target system and component.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_mission_request_list_t
        {
            public const byte MAVLINK_MSG_ID = 43;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 4 bytes. count is 16-bit, so a mission list can announce up to 65535 items.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_mission_count_t
        {
            public const byte MAVLINK_MSG_ID = 44;
            public ushort count;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 3 bytes. In MAVLink, type holds a MAV_MISSION_RESULT such as MAV_MISSION_ACCEPTED (0) or
        /// MAV_MISSION_INVALID_SEQUENCE (13).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_mission_ack_t
        {
            public const byte MAVLINK_MSG_ID = 47;
            public byte target_system;
            public byte target_component;
            public byte type;
        }

        /// <summary>
        /// Same 4-byte layout as mavlink_mission_request_t, under id 51.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_mission_request_int_t
        {
            public const byte MAVLINK_MSG_ID = 51;
            public ushort seq;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 26 bytes: five floats (20), two signed bearings (4) and a 16-bit wp_dist.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_nav_controller_output_t
        {
            public const byte MAVLINK_MSG_ID = 62;
            public float nav_roll;
            public float nav_pitch;
            public float alt_error;
            public float aspd_error;
            public float xtrack_error;
            public short nav_bearing;
            public short target_bearing;
            public ushort wp_dist;
        }

        /// <summary>
        /// 6 bytes. Per the MAVLink definition, req_stream_id takes a MAV_DATA_STREAM value, for
        /// example POSITION = 6, and start_stop is 1 to start the stream or 0 to stop it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_request_data_stream_t
        {
            public const byte MAVLINK_MSG_ID = 66;
            public ushort req_message_rate;
            public byte target_system;
            public byte target_component;
            public byte req_stream_id;
            public byte start_stop;
        }

        /// <summary>
        /// 20 bytes: eight 16-bit channels, a 16-bit chan_mask, then the target bytes. The extra
        /// mask moves the target bytes two places later than in mavlink_rc_channels_old_override_t.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_rc_channels_override_t
        {
            public const byte MAVLINK_MSG_ID = 70;
            public ushort chan1_raw;
            public ushort chan2_raw;
            public ushort chan3_raw;
            public ushort chan4_raw;
            public ushort chan5_raw;
            public ushort chan6_raw;
            public ushort chan7_raw;
            public ushort chan8_raw;
            public ushort chan_mask;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// Same as mavlink_rc_channels_override_t without chan_mask, for 18 bytes. It defines no
        /// MAVLINK_MSG_ID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_rc_channels_old_override_t
        {
            public ushort chan1_raw;
            public ushort chan2_raw;
            public ushort chan3_raw;
            public ushort chan4_raw;
            public ushort chan5_raw;
            public ushort chan6_raw;
            public ushort chan7_raw;
            public ushort chan8_raw;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 37 bytes, the same as mavlink_mission_item_t. In MAVLink's int form, x and y are
        /// latitude and longitude × 10^7, so 22.5° is 225000000, while z stays a float.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_mission_item_int_t
        {
            public const byte MAVLINK_MSG_ID = 73;
            public float param1;
            public float param2;
            public float param3;
            public float param4;
            public int x;
            public int y;
            public float z;
            public ushort seq;
            public ushort command;
            public byte target_system;
            public byte target_component;
            public byte frame;
            public byte current;
            public byte autocontinue;
        }

        /// <summary>
        /// 22 bytes: four floats, a signed heading, then throttle and distance.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_vfr_hud_t
        {
            public const byte MAVLINK_MSG_ID = 74;
            public float airspeed;
            public float groundspeed;
            public float alt;
            public float climb;
            public short heading;
            public ushort throttle;
            public ushort distance;
        }

        /// <summary>
        /// Matches the first 20 bytes of mavlink_vfr_hud_t, without distance. It defines no
        /// MAVLINK_MSG_ID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_vfr_hud_old_t
        {
            public float airspeed;
            public float groundspeed;
            public float alt;
            public float climb;
            public short heading;
            public ushort throttle;
        }

        /// <summary>
        /// 33 bytes: param1 to param7 (28), command (2) and three single bytes. command is a ushort
        /// so that values such as COMPONENT_ARM_DISARM = 400, which would not fit in a byte, come
        /// through intact.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_command_long_t
        {
            public const byte MAVLINK_MSG_ID = 76;
            public float param1;
            public float param2;
            public float param3;
            public float param4;
            public float param5;
            public float param6;
            public float param7;
            public ushort command;
            public byte target_system;
            public byte target_component;
            public byte confirmation;
        }

        /// <summary>
        /// 3 bytes: the 16-bit command being answered and a result byte, where MAV_RESULT.ACCEPTED
        /// is 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_command_ack_t
        {
            public const byte MAVLINK_MSG_ID = 77;
            public ushort command;
            public byte result;
        }

        /// <summary>
        /// 22 bytes: the same nine axes as mavlink_raw_imu_t but with a 4-byte boot time instead of
        /// an 8-byte timestamp.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_scaled_imu2_t
        {
            public const byte MAVLINK_MSG_ID = 116;
            public uint time_boot_ms;
            public short xacc;
            public short yacc;
            public short zacc;
            public short xgyro;
            public short ygyro;
            public short zgyro;
            public short xmag;
            public short ymag;
            public short zmag;
        }

        /// <summary>
        /// 6 bytes: the start and end log numbers, then the target system and component.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_log_request_list_t
        {
            public const byte MAVLINK_MSG_ID = 117;
            public ushort start;
            public ushort end;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 14 bytes: time and size (8), then id, num_logs and last_log_num.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_log_entry_t
        {
            public const byte MAVLINK_MSG_ID = 118;
            public uint time_utc;
            public uint size;
            public ushort id;
            public ushort num_logs;
            public ushort last_log_num;
        }

        /// <summary>
        /// 12 bytes. ofs and count are 32-bit, so a request can name any byte offset a uint holds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_log_request_data_t
        {
            public const byte MAVLINK_MSG_ID = 119;
            public uint ofs;
            public uint count;
            public ushort id;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 97 bytes. data is always a 90-byte slot and count says how many of those bytes are
        /// meaningful; a last chunk of 37 bytes still marshals all 90.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_log_data_t
        {
            public const byte MAVLINK_MSG_ID = 120;
            public uint ofs;
            public ushort id;
            public byte count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 90)]
            public byte[] data;
        }

        /// <summary>
        /// 2 bytes: only the target system and component.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_log_request_end_t
        {
            public const byte MAVLINK_MSG_ID = 122;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 255 bytes: seqnr (2) plus a 253-byte text slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_encapsulated_data_t
        {
            public const byte MAVLINK_MSG_ID = 131;
            public ushort seqnr;
            /// <summary>
            /// ByValTStr with SizeConst 253 makes a fixed ANSI buffer that includes the terminating
            /// zero, so at most 252 characters survive marshalling. This is the only field that
            /// CharSet.Ansi affects.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 253)]
            public string data;
        }

        /// <summary>
        /// 42 bytes: a float, two ints, six calibration floats, then three signed 16-bit
        /// magnetometer offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_sensor_offsets_t
        {
            public const byte MAVLINK_MSG_ID = 150;
            public float mag_declination;
            public int raw_press;
            public int raw_temp;
            public float gyro_cal_x;
            public float gyro_cal_y;
            public float gyro_cal_z;
            public float accel_cal_x;
            public float accel_cal_y;
            public float accel_cal_z;
            public short mag_ofs_x;
            public short mag_ofs_y;
            public short mag_ofs_z;
        }

        /// <summary>
        /// 4 bytes: two 16-bit values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_meminfo_t
        {
            public const byte MAVLINK_MSG_ID = 152;
            public ushort brkval;
            public ushort freemem;
        }

        /// <summary>
        /// 12 bytes. Unlike most positions in this file, lat and lng are floats here rather than
        /// scaled integers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_fence_point_t
        {
            public const byte MAVLINK_MSG_ID = 160;
            public float lat;
            public float lng;
            public byte target_system;
            public byte target_component;
            public byte idx;
            public byte count;
        }

        /// <summary>
        /// 9 bytes: two 16-bit counters followed by five single bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_radio_t
        {
            public const byte MAVLINK_MSG_ID = 166;
            public ushort rxerrors;
            /// <summary>
            /// The @ prefix lets the keyword fixed be used as a field name; on the wire only
            /// position and size count.
            /// </summary>
            public ushort @fixed;
            public byte rssi;
            public byte remrssi;
            public byte txbuf;
            public byte noise;
            public byte remnoise;
        }

        /// <summary>
        /// 19 bytes. lat and lng are int, while alt and break_alt are signed 16-bit and limited to
        /// −32768..32767.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_rally_point_t
        {
            public const byte MAVLINK_MSG_ID = 175;
            public int lat;
            public int lng;
            public short alt;
            public short break_alt;
            public ushort land_dir;
            public byte target_system;
            public byte target_component;
            public byte idx;
            public byte count;
            public byte flags;
        }

        /// <summary>
        /// 10 bytes: four single bytes then a fixed six-byte data slot. length is a separate byte
        /// and is not tied to the slot here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_camera_upstream_info_t
        {
            public const byte MAVLINK_MSG_ID = 181;
            public byte seq;
            public byte command;
            public byte ack;
            public byte length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] data;
        }

        /// <summary>
        /// 4 bytes, all single-byte fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_camera_downstream_info_t
        {
            public const byte MAVLINK_MSG_ID = 182;
            public byte command;
            public byte length;
            public byte response;
            public byte status;
        }

        /// <summary>
        /// 8 bytes: three 16-bit values, then packet_count and check_result.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_socket_info_t
        {
            public const byte MAVLINK_MSG_ID = 184;
            public ushort min_packet_num;
            public ushort max_packet_num;
            public ushort last_max_seq;
            public byte packet_count;
            public byte check_result;
        }

        /// <summary>
        /// 33 bytes: a fixed 32-byte seats slot followed by filled_seats.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_seats_info_t_modified
        {
            public const byte MAVLINK_MSG_ID = 185;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] seats;
            public byte filled_seats;
        }

        /// <summary>
        /// 11 bytes: three single bytes, then a fixed eight-byte data slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_ballcam_cmd_t
        {
            public const byte MAVLINK_MSG_ID = 187;
            public byte seq_info;
            public byte cmd;
            public byte len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] data;
        }

        /// <summary>
        /// 14 bytes. The 4-byte id comes first, ahead of the two single bytes and the eight-byte
        /// data slot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_ballcam_rpy_t
        {
            public const byte MAVLINK_MSG_ID = 188;
            public uint id;
            public byte seq_info;
            public byte len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] data;
        }

        /// <summary>
        /// 2 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_landgear_cmd_t
        {
            public const byte MAVLINK_MSG_ID = 190;
            public byte cmd;
            public byte period;
        }

        /// <summary>
        /// 11 bytes, the same shape as mavlink_ballcam_cmd_t under id 192.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_ballcam_trans_rpy_t
        {
            public const byte MAVLINK_MSG_ID = 192;
            public byte seq;
            public byte id;
            public byte len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] data;
        }

        /// <summary>
        /// 9 bytes: an eight-byte var4 slot, then var2.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_extra1_t
        {
            public const byte MAVLINK_MSG_ID = 212;

            /// <summary>
            /// This parameterless struct constructor, allowed from C# 10, runs only for an explicit
            /// new mavlink_extra1_t(). default(mavlink_extra1_t), array elements and
            /// zero-initialised fields skip it, and in those cases var4 is null.
            /// </summary>
            public mavlink_extra1_t()
            {
                var4 = new byte[8];
                var2 = 0;
            }

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] var4;
            public byte var2;
        }

        /// <summary>
        /// 9 bytes: a signed yaw, three unsigned channels and a mode byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_avatar_t
        {
            public const byte MAVLINK_MSG_ID = 213;
            public short yaw;
            public ushort chan1_raw;
            public ushort chan2_raw;
            public ushort chan3_raw;
            public byte mode;
        }

        /// <summary>
        /// 26 bytes: two floats (8), eight channels (16), then the target bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_rc_mobile_control_t
        {
            public const byte MAVLINK_MSG_ID = 214;
            public float Yaw;
            public float alt;
            public ushort chan1_raw;
            public ushort chan2_raw;
            public ushort chan3_raw;
            public ushort chan4_raw;
            public ushort chan5_raw;
            public ushort chan6_raw;
            public ushort chan7_raw;
            public ushort chan8_raw;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 10 bytes: only channels one to four, then the target bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_rc_channels_override_1234_t
        {
            public const byte MAVLINK_MSG_ID = 215;
            public ushort chan1_raw;
            public ushort chan2_raw;
            public ushort chan3_raw;
            public ushort chan4_raw;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 5 bytes: one 16-bit value followed by three single bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_rc_channels_override_one_channel_t
        {
            public const byte MAVLINK_MSG_ID = 216;
            public ushort chan_raw;
            public byte target_system;
            public byte target_component;
            public byte chan_num;
        }

        /// <summary>
        /// 14 bytes: an 8-byte timestamp, a 16-bit record_time and four bytes. It defines no
        /// MAVLINK_MSG_ID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_gimbal_info_t
        {
            public ulong timestamp;
            public ushort record_time;
            public byte cmd;
            public byte type;
            public byte operation_type;
            public byte operation_param1;
        }

        /// <summary>
        /// 51 bytes: severity, then a fixed 50-byte text slot of raw bytes. As in MAVLink, a full
        /// 50-byte message carries no terminating zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_statustext_t
        {
            public const byte MAVLINK_MSG_ID = 253;
            public byte severity;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
            public byte[] text;
        }

        /// <summary>
        /// 21 bytes: a 4-byte time_usec, eight servo values (16) and port. Its id, 36, equals
        /// PrireRaMessageId.SERVO_OUTPUT_RAW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_servo_output_raw_t
        {
            public const byte MAVLINK_MSG_ID = 36;
            public uint time_usec;
            public ushort servo1_raw;
            public ushort servo2_raw;
            public ushort servo3_raw;
            public ushort servo4_raw;
            public ushort servo5_raw;
            public ushort servo6_raw;
            public ushort servo7_raw;
            public ushort servo8_raw;
            public byte port;
        }

        /// <summary>
        /// Sixteen 16-bit servo values, 32 bytes, with no timestamp, port or MAVLINK_MSG_ID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_servo_output_raw_t_old
        {
            public ushort servo1_raw;
            public ushort servo2_raw;
            public ushort servo3_raw;
            public ushort servo4_raw;
            public ushort servo5_raw;
            public ushort servo6_raw;
            public ushort servo7_raw;
            public ushort servo8_raw;
            public ushort servo9_raw;
            public ushort servo10_raw;
            public ushort servo11_raw;
            public ushort servo12_raw;
            public ushort servo13_raw;
            public ushort servo14_raw;
            public ushort servo15_raw;
            public ushort servo16_raw;
        }

        /// <summary>
        /// 2 bytes: just seq. Its id, 42, equals PrireRaMessageId.MISSION_CURRENT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_mission_current_t
        {
            public const byte MAVLINK_MSG_ID = 42;
            public ushort seq;
        }

        /// <summary>
        /// 113 bytes. data is a fixed 110-byte slot, and len is a separate byte recording how much
        /// of it is used.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_gps_inject_data_t
        {
            public const byte MAVLINK_MSG_ID = 123;
            public byte target_system;
            public byte target_component;
            public byte len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 110)]
            public byte[] data;
        }

        /// <summary>
        /// 35 bytes: the gps_raw_int fields plus dgps_age (4) and dgps_numch (1). dgps_age sits
        /// between alt and eph, so every later field is offset by 4 from mavlink_gps_raw_int_t. The
        /// id 124 equals PrireRaMessageId.GPS2RAW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_gps2_raw_t
        {
            public const byte MAVLINK_MSG_ID = 124;
            public ulong time_usec;
            public int lat;
            public int lon;
            public int alt;
            public uint dgps_age;
            public ushort eph;
            public ushort epv;
            public ushort vel;
            public ushort cog;
            public byte fix_type;
            public byte satellites_visible;
            public byte dgps_numch;
        }

        /// <summary>
        /// 3 bytes: a 16-bit Vcc and one error counter. Its id, 165, equals
        /// PrireRaMessageId.HWSTATUS.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_hwstatus_t
        {
            public const byte MAVLINK_MSG_ID = 165;
            public ushort Vcc;
            public byte I2Cerr;
        }

        /// <summary>
        /// 52 bytes: three ints (12), three floats (12), the four-float q slot (16) and three
        /// approach floats (12). The id 242 equals PrireRaMessageId.HOME_POSITION.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_home_position_t
        {
            public const byte MAVLINK_MSG_ID = 242;
            public int latitude;
            public int longitude;
            public int altitude;
            public float x;
            public float y;
            public float z;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] q;
            public float approach_x;
            public float approach_y;
            public float approach_z;
        }

        /// <summary>
        /// 9 bytes: two signed 32-bit ids and a pair byte. The id 201 equals
        /// PrireRaMessageId.EH_SET_PAIR.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_set_pair_t
        {
            public const byte MAVLINK_MSG_ID = 201;
            public int RxID;
            public int TxID;
            public byte pair;
        }

        /// <summary>
        /// 7 bytes: a 32-bit version and three info bytes, sent under id 217
        /// (PrireRaMessageId.HEARTBEAT) rather than MAVLink's heartbeat id 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_heartbeat_t
        {
            public const byte MAVLINK_MSG_ID = 217;
            public uint version;
            public byte info_1;
            public byte info_2;
            public byte info_3;
        }

        /// <summary>
        /// 5 bytes: a 16-bit rates_1 and three info bytes, under id 218
        /// (PrireRaMessageId.HEARTBEAT2).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_heartbeat2_t
        {
            public const byte MAVLINK_MSG_ID = 218;
            public ushort rates_1;
            public byte info_1;
            public byte info_2;
            public byte info_3;
        }

        /// <summary>
        /// 4 bytes: a single 32-bit bms_info word, under id 219 (INFO_BITS).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_info_bits_t
        {
            public const byte MAVLINK_MSG_ID = 219;
            public uint bms_info;
        }

        /// <summary>
        /// 7 bytes: a 32-bit version and three single bytes, under id 220 (DEVICE_VERSION).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_device_version_t
        {
            public const byte MAVLINK_MSG_ID = 220;
            public uint version;
            public byte device;
            public byte instance;
            public byte num_instances;
        }

        /// <summary>
        /// 20 bytes: a 64-bit bms_error at offset 0, then three floats. The id 221 equals
        /// PrireRaMessageId.EH_Stream_1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_stream1_t
        {
            public const byte MAVLINK_MSG_ID = 221;
            public ulong bms_error;
            public float can_fly_time;
            public float return_time;
            public float land_time;
        }

        /// <summary>
        /// 6 bytes: a 32-bit state1 and a 16-bit state2, under id 222 (EH_Stream_2).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_stream2_t
        {
            public const byte MAVLINK_MSG_ID = 222;
            public uint state1;
            public ushort state2;
        }

        /// <summary>
        /// 18 bytes: an 8-byte timestamp, current and voltage floats, then INDEX and SOC. The id
        /// 223 equals EH_BCU_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_stg_bcu_info_t
        {
            public const byte MAVLINK_MSG_ID = 223;
            public ulong time_usec;
            public float CURR;
            public float VOL;
            public byte INDEX;
            public byte SOC;
        }

        /// <summary>
        /// 13 bytes: six signed 16-bit values, each limited to −32768..32767 (RPM included), then
        /// INDEX. The id 225 equals EH_ESC_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_stg_esc_info_t
        {
            public const byte MAVLINK_MSG_ID = 225;
            public short QCURR;
            public short DCURR;
            public short TEMP1;
            public short TEMP2;
            public short VOL;
            public short RPM;
            public byte INDEX;
        }

        /// <summary>
        /// 10 bytes: the max and min cell voltage floats, then their two index bytes. The id 226
        /// equals EH_BMS_MAX_V.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_stg_bms_maxv_t
        {
            public const byte MAVLINK_MSG_ID = 226;
            public float maxcell_volt;
            public float mincell_volt;
            public byte maxcell_index;
            public byte mincell_index;
        }

        /// <summary>
        /// 56 bytes: alarm_bits (4), nine floats (36), four ushorts (8) and eight bytes. Most
        /// fields have a same-named counterpart in the PMU model; bms_state, charge_state and
        /// alarm_level are raw bytes for the BMSStateType, ChargeStateType and BMSAlarmLevelType
        /// enums, and health is a byte where PMU has IsBadHealthy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_stg_pmu_t
        {
            public const byte MAVLINK_MSG_ID = 227;
            public uint alarm_bits;
            public float voltage;
            public float current;
            public float mah;
            public float board_temp;
            public float cell_temp;
            public float avg_cell_voltage;
            public float max_cell_voltage;
            public float min_cell_voltage;
            public float cell_voltage_diff;
            public ushort cycle;
            public ushort remain_charge_time;
            public ushort remain_discharge_time;
            public ushort heartbeat;
            public byte index;
            public byte health;
            public byte soc;
            public byte soh;
            public byte bms_state;
            public byte charge_state;
            public byte switch_state;
            public byte alarm_level;
        }

        /// <summary>
        /// 12 bytes, all single-byte fields. The id 228 equals PrireRaMessageId.EH_HBU_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_hbu_state_t
        {
            public const byte MAVLINK_MSG_ID = 228;
            public byte hbu_index;
            public byte hbu_total;
            public byte hbu_vote_enable;
            public byte is_master;
            public byte master_switch_reason;
            public byte remote0_alive;
            public byte remote0_vote_fail_items;
            public byte remote1_alive;
            public byte remote1_vote_fail_items;
            public byte self_vote_fail_items;
            public byte startup_OK;
            public byte vote_fail_reason;
        }

        /// <summary>
        /// 24 bytes: a 32-bit time (4), three floats (12), two ushorts (4) and four bytes. The id
        /// 229 equals EH_BMS_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_stg_bms_info
        {
            public const byte MAVLINK_MSG_ID = 229;
            public uint time_usec;
            public float average_vol;
            public float max_temp;
            public float min_temp;
            public ushort bcu_discharging;
            public ushort bcu_switch;
            public byte alarm_index;
            public byte alarm_level;
            public byte state;
            public byte health;
        }

        /// <summary>
        /// 34 bytes: an 8-byte timestamp, six floats (24), then index at offset 32 and SOC. The id
        /// 230 equals EH_SELF_BCU_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_bms_bcu_t
        {
            public const byte MAVLINK_MSG_ID = 230;
            public ulong time_usec;
            public float current;
            public float voltage;
            public float max_cell_temp;
            public float min_cell_temp;
            public float max_cell_voltage;
            public float min_cell_voltage;
            public byte index;
            public byte SOC;
        }

        /// <summary>
        /// 10 bytes: a 64-bit alarm_flag, then index and alarm_level. The id 231 equals
        /// EH_SELF_BCU_ALARM.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_bms_alarm
        {
            public const byte MAVLINK_MSG_ID = 231;
            public ulong alarm_flag;
            public byte index;
            public byte alarm_level;
        }

        /// <summary>
        /// 9 bytes: four signed 16-bit times, then state. The id 232 equals EH_BMS_CHARGE_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_bms_charge_info
        {
            public const byte MAVLINK_MSG_ID = 232;
            public short already_charge_time;
            public short already_discharge_time;
            public short remain_charge_time;
            public short remain_discharge_time;
            public byte state;
        }

        /// <summary>
        /// 13 bytes: can_id (4), len (1) and a fixed eight-byte data slot, the classic CAN limit of
        /// eight data bytes. The same three values make up CCUDataReceivedEventArgs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_ccu_msg_t
        {
            public const byte MAVLINK_MSG_ID = 233;
            public uint can_id;
            public byte len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] data;
        }

        /// <summary>
        /// 18 bytes: four floats, then index and health. These line up with the PCU model's
        /// voltages, current and temperature. The id 234 equals EH_PCU_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_stg_pcu_t
        {
            public const byte MAVLINK_MSG_ID = 234;
            public float input_voltage;
            public float output_voltage;
            public float current;
            public float temperature;
            public byte index;
            public byte health;
        }

        /// <summary>
        /// 36 bytes: nine floats in the same order as the Engine model's properties, from
        /// air_pressure to water_temp. The id 235 equals ENGINE_DATA.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_engine_data_t
        {
            public const byte MAVLINK_MSG_ID = 235;
            public float air_pressure;
            public float engine_spd;
            public float fuel_pressure;
            public float fuel_qty;
            public float oil_pressure;
            public float oil_temp;
            public float propeller_spd;
            public float voltage;
            public float water_temp;
        }

        /// <summary>
        /// 14 bytes: three ints (12), then type and in_fence. The id 236 equals FENCE_DATA.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_fence_data_t
        {
            public const byte MAVLINK_MSG_ID = 236;
            public int lat;
            public int lng;
            public int alt;
            public byte type;
            public byte in_fence;
        }

        /// <summary>
        /// 29 bytes, starting with the 8-byte d_data, then four floats, frame_index and three
        /// bytes. The id 237 equals EXTENT_SENSOR_MSG, and ExtSensorData holds the same nine
        /// values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_ext_sensor_msg_t
        {
            public const byte MAVLINK_MSG_ID = 237;
            public double d_data;
            public float f_data1;
            public float f_data2;
            public float f_data3;
            public float f_data4;
            public ushort frame_index;
            public byte sensor_index;
            public byte sensor_type;
            public byte sensor_health;
        }

        /// <summary>
        /// 18 bytes: two 64-bit times, then a 16-bit gcs_id. The id 238 equals GCS_LOOP_TEST.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_gcs_loop_test_t
        {
            public const byte MAVLINK_MSG_ID = 238;
            public ulong gcs_time;
            public ulong fcu_time;
            public ushort gcs_id;
        }

        /// <summary>
        /// 12 bytes: hacc and vacc (8), index, then a three-byte cno slot. The id 240 equals
        /// PRIRERA_GPS_ACCURACY.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_gps_accuracy_t
        {
            public const byte MAVLINK_MSG_ID = 240;
            public float hacc;
            public float vacc;
            public byte index;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] cno;
        }

        /// <summary>
        /// 16 bytes: seven 16-bit distances, then sensor_type and sensor_health, the same fields as
        /// the ObstaclesDistance model. The id 241 equals OBSTACLE_DISTANCE.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_obstacles_distance_t
        {
            public const byte MAVLINK_MSG_ID = 241;
            public ushort front_distance;
            public ushort left_front_distance;
            public ushort left_distance;
            public ushort left_back_distance;
            public ushort right_front_distance;
            public ushort right_distance;
            public ushort right_back_distance;
            public byte sensor_type;
            public byte sensor_health;
        }

        /// <summary>
        /// 14 bytes: two signed 32-bit centre coordinates, an unsigned radius and a signed 16-bit
        /// rate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_circle_cmd_t
        {
            public const byte MAVLINK_MSG_ID = 211;
            public int center_lat;
            public int center_lng;
            public uint radius;
            public short rate;
        }

        /// <summary>
        /// 19 bytes. The four-float ext1 slot (16 bytes) comes first as the widest element type,
        /// followed by command and the two target bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_request_command_t
        {
            public const byte MAVLINK_MSG_ID = 200;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] ext1;
            public byte command;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 2 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_manual_ignition_t
        {
            public const byte MAVLINK_MSG_ID = 202;
            public byte ctrl_aut;
            public byte mode;
        }

        /// <summary>
        /// 13 bytes: three ints and a type byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_change_position_t
        {
            public const byte MAVLINK_MSG_ID = 203;
            public int lat;
            public int lng;
            public int alt;
            public byte type;
        }

        /// <summary>
        /// 9 bytes: a float yaw, a 32-bit total_time and a mode byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_yaw_control_t
        {
            public const byte MAVLINK_MSG_ID = 204;
            public float yaw;
            public uint total_time;
            public byte mode;
        }

        /// <summary>
        /// 10 bytes: two floats, then command and seq.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_hover_t
        {
            public const byte MAVLINK_MSG_ID = 205;
            public float param1;
            public float param2;
            public byte command;
            public byte seq;
        }

        /// <summary>
        /// 13 bytes, the same shape as mavlink_change_position_t but with fence_type as its last
        /// byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_online_safe_t
        {
            public const byte MAVLINK_MSG_ID = 207;
            public int lat;
            public int lng;
            public int alt;
            public byte fence_type;
        }

        /// <summary>
        /// 4 bytes: two signed 16-bit values, so both direction and distance can be negative.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_micro_move_t
        {
            public const byte MAVLINK_MSG_ID = 208;
            public short direction;
            public short distance;
        }

        /// <summary>
        /// 18 bytes: two ints and a float (12), a signed alt and an unsigned gim_pitch (4), then
        /// the target bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_follow_me_t
        {
            public const byte MAVLINK_MSG_ID = 243;
            public int lat;
            public int lng;
            public float yaw;
            public short alt;
            public ushort gim_pitch;
            public byte target_system;
            public byte target_component;
        }

        /// <summary>
        /// 3 bytes: a signed 16-bit point_yaw and a mode byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_cmd_set_gimbal_t
        {
            public const byte MAVLINK_MSG_ID = 244;
            public short point_yaw;
            public byte mode;
        }

        /// <summary>
        /// 36 bytes and no MAVLINK_MSG_ID. bms_error sits at offset 8 here rather than at 0 as in
        /// mavlink_prirera_stream1_t, so the two layouts do not read each other's bytes the same
        /// way.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_stream1_stg_t
        {
            public ulong battery_problem_bits;
            public ulong bms_error;
            public float remain_time;
            public float rtl_time;
            public float land_time;
            public float can_fly_time;
            public float return_time;
        }

        /// <summary>
        /// 43 bytes with no MAVLINK_MSG_ID. It matches mavlink_prirera_bms_bcu_t up to
        /// min_cell_voltage, then adds max_mostemp and max_restemp (8 bytes), which moves index
        /// from offset 32 to 40; a trailing health byte follows SOC.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_prirera_bms_bcu_t_g2
        {
            public ulong time_usec;
            public float current;
            public float voltage;
            public float max_cell_temp;
            public float min_cell_temp;
            public float max_cell_voltage;
            public float min_cell_voltage;
            public float max_mostemp;
            public float max_restemp;
            public byte index;
            public byte SOC;
            public byte health;
        }

        /// <summary>
        /// 10 bytes: two speed floats followed by two single bytes. It defines no MAVLINK_MSG_ID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct mavlink_engine_spd_t
        {
            public float desired_speed;
            public float measured_speed;
            public byte ial_step;
            public byte auto_ial;
        }
    }
}
