/*
 * Declares the callback signatures the copter class uses to raise its events. It also declares
 * enums that give names to numeric sensor and flight mode codes. The mode enums attach a display
 * label to a mode number through DisplayText attributes, one enum in English and one in Chinese,
 * and both use the same numbers.
 */
using static PrireRa.Protocols.MAVLink;
using System;
using TaskTools.Attributes;

namespace PrireRa.Copters
{
   
    /// <summary>
    /// ardu copter2的代码:
    /// </summary>
    public partial class PrireraCopter : UIOperationDispatcher
    {

        /// <summary>
        /// Carries a parameter's string ID with its index and the total count, so a handler can
        /// report progress as the index moves toward the count.
        /// </summary>
        public delegate void MyEvent(object sender, string ParamID, Int32 ParamIndex, Int32 ParamCount);

        public delegate void MyEventHandler(object sender, UInt32 iError, UInt64 iCount);

        /// <summary>
        /// Unlike the other handlers this takes no sender, only a count, a data total and the
        /// command byte involved.
        /// </summary>
        public delegate void ErrorDataEventHandle(UInt32 itimes, UInt64 iDataCount, Byte sCommand);

       /// <summary>
        /// 传感器数据帧
        /// </summary>
        public delegate void MyRevEvent(object sender, Byte StreamType);

        /// <summary>
        /// sonar数据帧
        /// </summary>
        public delegate void MyRevSensorEvent(object sender);

        /// <summary>
        /// imu2数据帧
        /// </summary>
        public delegate void MyRevScaleImu2Event(object sender);



        /// <summary>
        /// MAV_MISSION_RESULT comes from the MAVLink class brought in by the using static directive
        /// above.
        /// </summary>
        public delegate void MissionResultHandle(MAV_MISSION_RESULT missionresult);

        /// <summary>
        /// 文件传输完成事件
        /// </summary>
        public delegate void MyRevFileTransResultEvent(object sender);

        /// <summary>
        /// 透传包完成事件
        /// </summary>
        public delegate void MyRevEncapsulatedDataEvent(object sender);

        /// <summary>
        /// 获取飞控log完成事件
        /// </summary>
        public delegate void GetLogData(String log);

        /// <summary>
        /// 电台信息包回传信息
        /// </summary>
        public delegate void MyRevSocketInfoEvent(object sender);

        /// <summary>
        /// 座位已定信息回传
        /// </summary>
        public delegate void MyRevSeatsInfoEvent(object sender);

        /// <summary>
        /// lina校准结果回传事件
        /// </summary>
        public delegate void MyRevTellCopterResultEvent(object sender);
        public delegate void MyRevCameraDownStreamEvent(object sender);
        public delegate void MyRevSensorOffsetsEvent(object sender);

        /// <summary>
        /// Numbers the sensor kinds 0 to 5, so a sensor kind can be stored or passed as a small
        /// integer.
        /// </summary>
        public enum Sensoroffsetsenum
        {
            gyro = 0,
            accelerometer = 1,
            magnetometer = 2,
            barometer = 3,
            optical_flow = 4,
            second_magnetometer = 5,
        }

        /// <summary>
        /// Values follow the numeric mode codes, and only modes 0 to 9 and TOY carry a DisplayText
        /// label.
        /// </summary>
        public enum ac2modes
        {
            [DisplayText("STABILIZE")] STABILIZE = 0,
            [DisplayText("ACRO")] ACRO = 1,
            [DisplayText("ALT HOLD")] ALT_HOLD = 2,
            [DisplayText("AUTO")] AUTO = 3,
            [DisplayText("GUIDED")] GUIDED = 4,
            [DisplayText("LOITER")] LOITER = 5, 
            [DisplayText("RTL")] RTL = 6, 
            [DisplayText("CIRCLE")] CIRCLE = 7,
            [DisplayText("POS HOLD")] POSITION = 8, 
            [DisplayText("LAND")] LAND = 9, 
            OF_LOITER = 10, 
            DRIFT = 11,
            /// <summary>
            /// TOY reuses 11, the value of DRIFT, so both names parse to the same mode, and turning
            /// 11 back into a name may give either one.
            /// </summary>
            [DisplayText("TOY")] TOY = 11, 
            RESERVED_12 = 12,
            SPORT = 13, 
            FLIP = 14, 
            AUTOTUNE = 15, 
            POS_HOLD = 16, 
            BRAKE = 17,
            THROW = 18, 
            AVOID = 19, 
            FOLLOW = 20, 
            AVATAR_MANUAL = 21, 
            AVATAR_GPS = 22, 
            TAKEOFF = 23,
            LEANBACK = 24,
        }

        /// <summary>
        /// Holds the same member names and numbers as ac2modes with Chinese labels, so a mode value
        /// cast from one enum to the other keeps its meaning.
        /// </summary>
        public enum ac2modes_cn
        {
            [DisplayText("增稳模式")] STABILIZE = 0,
            [DisplayText("ACRO")] ACRO = 1,
            [DisplayText("定高模式")] ALT_HOLD = 2,
            [DisplayText("自动航线")] AUTO = 3,
            [DisplayText("指令模式")] GUIDED = 4,
            [DisplayText("定点定高")] LOITER = 5,
            [DisplayText("返航模式")] RTL = 6,
            [DisplayText("盘旋模式")] CIRCLE = 7,
            [DisplayText("位置保持")] POSITION = 8,
            [DisplayText("降落")] LAND = 9,
            OF_LOITER = 10,
            DRIFT = 11,
            [DisplayText("玩具")] TOY = 11,
            RESERVED_12 = 12,
            SPORT = 13,
            FLIP = 14,
            AUTOTUNE = 15,
            POS_HOLD = 16,
            BRAKE = 17,
            THROW = 18,
            AVOID = 19,
            FOLLOW = 20,
            AVATAR_MANUAL = 21,
            AVATAR_GPS = 22,
            TAKEOFF = 23,
            LEANBACK = 24,
        }

    }
}
