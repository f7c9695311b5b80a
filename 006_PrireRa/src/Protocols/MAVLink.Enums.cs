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
        /// of NAV_WAYPOINT and NAV_TAKEOFF. TELL_COPTER, FILE_TRANS_MODE and STG_POWER_CTRL are
        /// the vendor's own commands.
        /// </summary>
        public enum MAV_CMD : ushort
        {
            NAV_WAYPOINT = 16,
            WAYPOINT = 16,
            NAV_TAKEOFF = 22,
            TAKEOFF = 22,
            DO_MOTOR_TEST = 209,
            TELL_COPTER = 230,
            FILE_TRANS_MODE = 231,
            STG_POWER_CTRL = 232,
            PREFLIGHT_SET_SENSOR_OFFSETS = 242,
            MAV_CMD_PREFLIGHT_SET_SENSOR_OFFSETS = 242,
            PREFLIGHT_REBOOT_SHUTDOWN = 246,
            COMPONENT_ARM_DISARM = 400,
            MAV_CMD_AIRFRAME_CONFIGURATION = 2520,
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
    }
}
