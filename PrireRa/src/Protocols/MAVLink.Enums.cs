namespace PrireRa.Protocols
{
    public static partial class MAVLink
    {
        public enum MAV_TYPE : byte
        {
            GENERIC = 0,
            FIXED_WING = 1,
            QUADROTOR = 2,
            HELICOPTER = 4,
            GCS = 6,
            HEXAROTOR = 13,
            OCTOROTOR = 14,
        }

        /// <summary>
        /// ASCTEC_AIRBUS is the vendor's own autopilot id, outside the public list.
        /// </summary>
        public enum MAV_AUTOPILOT : byte
        {
            GENERIC = 0,
            INVALID = 8,
            ASCTEC_AIRBUS = 100,
        }

        /// <summary>
        /// Commands of COMMAND_LONG and mission items. WAYPOINT and TAKEOFF are the short names
        /// of NAV_WAYPOINT and NAV_TAKEOFF. The commands without a public number (TELL_COPTER,
        /// the CAN, CCU and camera-trigger commands, ...) are the vendor's own; they fit in a byte.
        /// </summary>
        public enum MAV_CMD : ushort
        {
            NAV_WAYPOINT = 16,
            WAYPOINT = 16,
            NAV_TAKEOFF = 22,
            NAV_TAKEOFF_LOCAL = 24,
            DO_SET_HOME = 179,
            DO_MOTOR_TEST = 209,
            TRIGGER_CAM_MOUNT_MODE = 225,
            TRIGGER_CAM_PITCH = 226,
            TRIGGER_CAM_ROLL = 227,
            TRIGGER_CAM_STABILIZE = 228,
            TELL_COPTER = 230,
            FILE_TRANS_MODE = 231,
            STG_POWER_CTRL = 232,
            STG_CCU = 233,
            GET_COPTER_ID = 234,
            GET_FCU_ID = 235,
            PREFLIGHT_CALIBRATION = 241,
            PREFLIGHT_SET_SENSOR_OFFSETS = 242,
            MAV_CMD_PREFLIGHT_SET_SENSOR_OFFSETS = 242,
            PREFLIGHT_REBOOT_SHUTDOWN = 246,
            CAN_CCU_RD_PARAM = 248,
            CAN_GET_CPUINFO = 249,
            CAN_SET_CPUINFO = 250,
            COMPONENT_ARM_DISARM = 400,
            GET_HOME_POSITION = 410,
        }

        /// <summary>
        /// The channels that forwarded payloads travel on.
        /// </summary>
        public enum comm_channel_t : byte
        {
            COMM_CHANNEL_GCS_TO_GPD_GENERAL2 = 2,
        }

        public enum MAV_RESULT : byte
        {
            ACCEPTED = 0,
        }

        public enum MAV_PARAM_TYPE : byte
        {
        }

        public enum MAV_MODE_FLAG : byte
        {
        }

        public enum MOTOR_TEST_THROTTLE_TYPE
        {
        }

        public enum MAV_FRAME : byte
        {
            GLOBAL = 0,
            MAV_FRAME_GLOBAL = 0,
            GLOBAL_RELATIVE_ALT = 3,
            MAV_FRAME_GLOBAL_RELATIVE_ALT = 3,
            GLOBAL_RELATIVE_ALT_INT = 6,
        }

        public enum MAV_DATA_STREAM : byte
        {
            ALL = 0,
            RAW_SENSORS = 1,
            EXTENDED_STATUS = 2,
            RC_CHANNELS = 3,
            RAW_CONTROLLER = 4,
            POSITION = 6,
            EXTRA1 = 10,
            EXTRA2 = 11,
            EXTRA3 = 12,
        }

        public enum MAV_MISSION_RESULT : byte
        {
            MAV_MISSION_ACCEPTED = 0,
            MAV_MISSION_ERROR = 1,
            MAV_MISSION_INVALID_SEQUENCE = 13,
        }

        /// <summary>
        /// param1 of the vendor's TELL_COPTER command.
        /// </summary>
        public enum tell_copter_params
        {
            TELL_COPTER_GET_STATIC_INFO = 1,
            TELL_COPTER_GET_START_POSITION = 2,
            TELL_COPTER_B_GUIDED_MODE = 3,
        }
    
        /// <summary>
        /// The vendor's commands in the older numbering, each in a byte.
        /// </summary>
        public enum MavCmd : byte
        {
            MAV_CMD_EH_MOTOR_IGNITOR = 201,
            MAV_CMD_EH_MOTOR_CLIMB_UP = 202,
        }

        /// <summary>
        /// Message ids of the packets that EHCopter decodes itself: the public MAVLink ids of the
        /// standard ones, the vendor's ids of the others.
        /// </summary>
        public enum PrireRaMessageId : byte
        {
            SYS_STATUS = 1,
            SERVO_OUTPUT_RAW = 36,
            MISSION_ITEM = 39,
            MISSION_REQUEST = 40,
            MISSION_CURRENT = 42,
            MISSION_COUNT = 44,
            MISSION_ACK = 47,
            MISSION_ITEM_INT = 73,
            COMMAND_LONG = 76,
            LOG_ENTRY = 118,
            LOG_DATA = 120,
            GPS2RAW = 124,
            HWSTATUS = 165,
            RALLY_POINT = 175,
            EKFSAANUNAV = 193,
            EH_SET_PAIR = 201,
            HEARTBEAT = 217,
            HEARTBEAT2 = 218,
            INFO_BITS = 219,
            DEVICE_VERSION = 220,
            EH_Stream_1 = 221,
            EH_Stream_2 = 222,
            EH_BCU_INFO = 223,
            EH_ESC_INFO = 225,
            EH_BMS_MAX_V = 226,
            EH_PMU = 227,
            EH_HBU_INFO = 228,
            EH_BMS_INFO = 229,
            EH_SELF_BCU_INFO = 230,
            EH_SELF_BCU_ALARM = 231,
            EH_BMS_CHARGE_INFO = 232,
            CCU_MSG = 233,
            EH_PCU_INFO = 234,
            ENGINE_DATA = 235,
            FENCE_DATA = 236,
            EXTENT_SENSOR_MSG = 237,
            GCS_LOOP_TEST = 238,
            EXTENT_SENSOR_MSG2 = 239,
            PRIRERA_GPS_ACCURACY = 240,
            OBSTACLE_DISTANCE = 241,
            HOME_POSITION = 242,
        }
    }
}
