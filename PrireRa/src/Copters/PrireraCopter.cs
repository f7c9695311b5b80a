/*
 * Holds one copter's telemetry and status as properties on this partial class derived from
 * UIOperationDispatcher. Most properties read or write a single private backing field. Values go
 * in through the setters and come out through the getters. Most setters are public, but relalt,
 * batteryTemperature and altorigin have private setters, so only code inside the class can change
 * them. Two properties have no field: IsConnected asks Connection.IsOpen on every read, and alt
 * subtracts altoffset from altorigin on every read. The accessors do no validation, conversion or
 * change notification. Every accessor is marked NoInlining.
 */
using System;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Communication;
using PrireRa.Protocols;
using System.Runtime.CompilerServices;
namespace PrireRa.Copters
{
    /// <summary>
    /// 针对指定要求机型的封装
    /// </summary>
    public partial class PrireraCopter : UIOperationDispatcher
    {
        /// <summary>
        /// 陀螺校准Y轴
        /// </summary>
        public float gyro_cal_y
        {
            // Returns the stored Y-axis gyro calibration exactly as last assigned. NoInlining
            // stops the JIT from folding this accessor into its callers, so each access stays a
            // real method call; the same attribute is on every accessor in the class.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aes; }
            // Stores any float, including NaN or infinity, with no range check. The next read of
            // gyro_cal_y returns that same value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aes = value; }
        }
        /// <summary>
        /// 陀螺校准Z轴
        /// </summary>
        public float gyro_cal_z
        {
            // The Z-axis gyro value lives in its own field, aet, so writing one gyro axis never
            // changes another.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aet; }
            // Writes aet directly; no other shown accessor reads or adjusts it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aet = value; }
        }
        /// <summary>
        /// 加速度X轴校准
        /// </summary>
        public float accel_cal_x
        {
            // The three accelerometer axes are held in separate fields (aeu, aev, aew), each read
            // and written on its own with no shared state.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aeu; }
            // Setting the X accelerometer value leaves the Y and Z values untouched.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aeu = value; }
        }

        /// <summary>
        /// 加速度Y轴校准
        /// </summary>
        public float accel_cal_y
        {
            // Returns aev unchanged; no scaling or unit conversion happens here.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aev; }
            // The value is passed straight through to aev.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aev = value; }
        }

        /// <summary>
        /// 加速度Z轴校准
        /// </summary>
        public float accel_cal_z
        {
            // The Z accelerometer value reads back exactly as stored in aew.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aew; }
            // Plain assignment; a caller that writes all three axes does so in three separate
            // calls.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aew = value; }
        }

        /// <summary>
        /// 参数总数
        /// </summary>
        public ushort param_total
        {
            // ushort limits the stored parameter total to the range 0 to 65535.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aex; }
            // The setter is public, so any caller can overwrite the total.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aex = value; }
        }
        /// <summary>
        /// 相对高度
        /// </summary>
        public int relalt
        {
            // relalt is an int, so only whole numbers can be held; a fractional relative height
            // cannot be stored through this property.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aey; }
            // Private setter, so only code inside PrireraCopter can assign relalt; outside callers
            // can read it but not write it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { aey = value; }
        }

        /// <summary>
        /// 电池温度
        /// </summary>
        public short batteryTemperature
        {
            // A short holds values from -32768 to 32767, which covers negative temperatures.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aez; }
            // Private setter, so outside code can only read the battery temperature.
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { aez = value; }
        }

        /// <summary>
        /// 飞控航点数量
        /// </summary>
        public ushort WpCount
        {
            // ushort holds a waypoint count from 0 to 65535.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afa; }
            // Overwrites the stored count with no comparison against any list of waypoints.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afa = value; }
        }

        /// <summary>
        /// 飞控传感器速率
        /// </summary>
        public byte RateSensors
        {
            // byte limits the stored rate to 0 to 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afb; }
            // The value is written to afb unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afb = value; }
        }
        /// <summary>
        /// 飞控包发送信息
        /// </summary>
        public double[] Packetspersecond
        {
            // Returns the stored array reference, not a copy, so a caller that changes an element
            // changes what every later reader sees.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afc; }
            // Replaces the whole array reference. Null is accepted, and later reads then return
            // null.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afc = value; }
        }

        /// <summary>
        /// 链接状态
        /// </summary>
        public Boolean IsConnected
        {
            // No backing field: every read asks Connection.IsOpen, so the result follows the link
            // state at the moment of the call. There is no setter.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Connection.IsOpen; }
        }

        /// <summary>
        /// 此机体Id
        /// </summary>
        public String Id
        {
            // Returns the string reference in afd, which may be null if nothing has been assigned.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afd; }
            // Any string, including null or empty, is stored as given.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afd = value; }
        }

        /// <summary>
        /// mavlink版本
        /// </summary>
        public byte mavlinkversion
        {
            // The version is held as a single byte, from 0 to 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afe; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afe = value; }
        }

        /// <summary>
        /// 飞机类型
        /// </summary>
        public MAV_TYPE aptype
        {
            // Returns the MAV_TYPE enum brought in by the static MAVLink import. A numeric value
            // cast to the enum can be stored even if it is not a named member.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aff; }
            // The enum value is stored without a check that it is defined.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aff = value; }
        }

        /// <summary>
        /// 飞控类型
        /// </summary>
        public MAV_AUTOPILOT apname
        {
            // Holds a MAV_AUTOPILOT value from the same MAVLink import and follows the same enum
            // rule as aptype.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afg; }
            // Stored without a check that the value is defined.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afg = value; }
        }

        /// <summary>
        /// 设备id 
        /// </summary>
        public byte sysid
        {
            // byte limits the system id to 0 to 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afh; }
            // Assigning here changes only the stored value; nothing else in these accessors reacts
            // to it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afh = value; }
        }

        /// <summary>
        /// 当前链路ID
        /// </summary>
        public byte compid
        {
            // Stored as a byte, from 0 to 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afi; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afi = value; }
        }

        /// <summary>
        /// 收包计数
        /// </summary>
        public byte recvpacketcount
        {
            // A byte holds 0 to 255. The stored count is whatever the caller last assigned; the
            // accessor does no counting itself.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afj; }
            // The caller supplies the new count directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afj = value; }
        }

        /// <summary>
        /// 解锁
        /// </summary>
        public Boolean armed
        {
            // Returns the stored armed flag as last assigned.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afk; }
            // The setter only changes the flag and sends no command to the vehicle.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afk = value; }
        }

        /// <summary>
        /// 故障保护
        /// </summary>
        public Boolean failsafe
        {
            // Returns the stored flag; true means the failsafe state was last reported as set.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afl; }
            // Plain flag assignment with no side effects.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afl = value; }
        }

        /// <summary>
        /// 当前模式
        /// </summary>
        public UInt32 mode
        {
            // The mode is kept as a raw UInt32 number; these accessors do no mapping to names.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afm; }
            // Any 32-bit value is accepted.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afm = value; }
        }

        /// <summary>
        /// 电池电压
        /// </summary>
        public float battery_voltage
        {
            // Returns the stored voltage as a float.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afn; }
            // No range check; a negative value would be stored as is.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afn = value; }
        }

        /// <summary>
        /// 剩余电池电量百分比
        /// </summary>
        public byte battery_remaining
        {
            // A byte holds 0 to 255, and the setter passes the value through unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afo; }
            // Writes afo directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afo = value; }
        }

        /// <summary>
        /// 电池当前电流
        /// </summary>
        public float current_battery
        {
            // Returns the last stored current reading.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afp; }
            // Stored unchanged in afp.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afp = value; }
        }


        /// <summary>
        /// 飞机预计还能飞行时间(秒)
        /// </summary>
        public float canFlyTime
        {
            // No estimate is computed here; the getter returns whatever value was last assigned,
            // in seconds.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afq; }
            // The caller computes the estimate before storing it.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afq = value; }
        }

        /// <summary>
        /// 飞机预计还能返航时间(秒)
        /// </summary>
        public float returnTime
        {
            // Like canFlyTime, this is a stored value in seconds, not derived on read.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afr; }
            // Writes afr directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afr = value; }
        }

        /// <summary>
        /// 飞机预计还能下降时间(秒)
        /// </summary>
        public float landTime
        {
            // Returns the stored descent-time estimate, in seconds.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afs; }
            // Stored unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afs = value; }
        }

        /// <summary>
        /// 空闲内存
        /// </summary>
        public float freemem
        {
            // Held as a float, although memory amounts are usually whole numbers.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aft; }
            // Writes aft directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aft = value; }
        }


        /// <summary>
        /// 刹车等级 -1无方式
        /// </summary>
        public float brklevel
        {
            // Returns the stored level; a value of -1 reads back as -1.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afu; }
            // Any float is accepted.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afu = value; }
        }


        /// <summary>
        /// 是否使用GPS
        /// </summary>
        public bool useLocation
        {
            // Returns the stored flag; the accessor itself does not enable or disable GPS.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afv; }
            // Plain flag assignment.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afv = value; }
        }

        /// <summary>
        /// gps海拔高度 米
        /// </summary>
        public float gpsalt
        {
            // Returns the stored GPS altitude in meters.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return afw; }
            // Stored unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { afw = value; }
        }

        /// <summary>
        /// gps精度
        /// </summary>
        public byte gpsstatus
        {
            // A byte holds 0 to 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aga; }
            // Writes aga directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aga = value; }
        }

        /// <summary>
        /// gps的hdop
        /// </summary>
        public float gpshdop
        {
            // Returns the stored HDOP as a float.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agb; }
            // Stored unchanged in agb.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agb = value; }
        }

        /// <summary>
        /// 卫星数量
        /// </summary>
        public byte satcount
        {
            // A byte limits the satellite count to 0 to 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agc; }
            // Writes agc directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agc = value; }
        }

        /// <summary>
        /// 地速 m/s
        /// </summary>
        public float groundspeed
        {
            // Returns the stored ground speed in m/s.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agd; }
            // Stored unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agd = value; }
        }

        /// <summary>
        /// 垂直速度 m/s向下为负
        /// </summary>
        public float climbspeed
        {
            // The sign is kept as given, so a negative stored value reads back negative.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return age; }
            // Writes age directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { age = value; }
        }

        /// <summary>
        /// 航向 度
        /// </summary>
        public float groundcourse
        {
            // groundcourse is a float, so fractional degrees are kept, unlike heading, which is a
            // short.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agf; }
            // Stored unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agf = value; }
        }

        /// <summary>
        /// 纬度
        /// </summary>
        public double lat
        {
            // Latitude uses a double for finer precision than the float fields.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agg; }
            // Writes agg directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agg = value; }
        }

        /// <summary>
        /// 经度
        /// </summary>
        public double lng
        {
            // Longitude is also a double and is set independently of latitude.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agh; }
            // Writes agh directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agh = value; }
        }


        /// <summary>
        /// 无人机roll
        /// </summary>
        public float nav_roll
        {
            // nav_roll is stored separately from roll, so the two can hold different values.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agi; }
            // Stored unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agi = value; }
        }

        /// <summary>
        /// 无人机pitch
        /// </summary>
        public float nav_pitch
        {
            // nav_pitch is likewise independent of pitch.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agj; }
            // Writes agj directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agj = value; }
        }

        /// <summary>
        /// 导航角度 飞机机头与当前目标位置方向的角度，从正北方向开始顺时钟方向度量 0-360°
        /// </summary>
        public Int16 nav_bearing
        {
            // An Int16 covers the 0 to 360 range with room to spare.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agk; }
            // No wrap into 0 to 360 is done here.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agk = value; }
        }


        /// <summary>
        /// 从当前位置到当前目标位置角度，从正北方向开始顺时钟方向度量,0-360°
        /// </summary>
        public short target_bearing
        {
            // target_bearing is a short, like nav_bearing.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agl; }
            // Stored as given.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agl = value; }
        }


        /// <summary>
        /// 到当前目标距离
        /// </summary>
        public float wp_dist
        {
            // Returns the stored distance.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agm; }
            // Writes agm directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agm = value; }
        }

        /// <summary>
        /// 高度误差
        /// </summary>
        public float alt_error
        {
            // Returns the stored altitude error.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agn; }
            // Writes agn directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agn = value; }
        }

        /// <summary>
        /// 空速误差
        /// </summary>
        public float aspd_error
        {
            // Returns the stored airspeed error.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ago; }
            // Writes ago directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ago = value; }
        }

        /// <summary>
        /// 路径误差
        /// </summary>
        public float xtrack_error
        {
            // Returns the stored path error.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agp; }
            // Writes agp directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agp = value; }
        }

        /// <summary>
        /// roll
        /// </summary>
        public float roll
        {
            // roll is separate from nav_roll, and both are floats.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agq; }
            // Stored unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agq = value; }
        }

        /// <summary>
        /// pitch
        /// </summary>
        public float pitch
        {
            // Returns the stored pitch.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agr; }
            // Writes agr directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agr = value; }
        }

        /// <summary>
        /// yaw
        /// </summary>
        public float yaw
        {
            // yaw is a float, while heading is a short held in a separate field.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ags; }
            // Stored unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ags = value; }
        }

        /// <summary>
        /// 当前机头朝向
        /// </summary>
        public short heading
        {
            // heading keeps only whole degrees because it is a short.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agt; }
            // Writes agt directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agt = value; }
        }

        /// <summary>
        /// 空速
        /// </summary>
        public float airspeed
        {
            // Returns the stored airspeed.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agu; }
            // Writes agu directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agu = value; }
        }

        /// <summary>
        /// 高度
        /// </summary>
        public float alt
        {
            // Computed on every read as altorigin minus altoffset, so changing either one changes
            // alt at once. For example, altorigin 120.5 and altoffset 20.5 read as 100. There is
            // no setter.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return altorigin - altoffset; }
        }

        /// <summary>
        /// 原始高度
        /// </summary>
        public float altorigin
        {
            // Returns the raw altitude with no offset applied.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agv; }
            // Private setter, so only this class can change the raw altitude that alt is derived
            // from.
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { agv = value; }
        }

        /// <summary>
        /// 油门
        /// </summary>
        public float ch3percent
        {
            // Returns the stored throttle percentage as a float.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agw; }
            // Not derived from ch3in; the two are assigned separately.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agw = value; }
        }

        /// <summary>
        /// 通道1输入
        /// </summary>
        public UInt16 ch1in
        {
            // Each channel input is a UInt16, from 0 to 65535, in its own field.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agx; }
            // Stored unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agx = value; }
        }

        /// <summary>
        /// 通道2输入
        /// </summary>
        public UInt16 ch2in
        {
            // Returns channel 2 as stored.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agy; }
            // Writes agy directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agy = value; }
        }

        /// <summary>
        /// 油门摇杆栏位
        /// </summary>
        public UInt16 ch3in
        {
            // ch3in is the raw throttle channel; ch3percent is a separate value that this accessor
            // does not update.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return agz; }
            // Writes agz directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { agz = value; }
        }

        /// <summary>
        /// 通道4输入
        /// </summary>
        public UInt16 ch4in
        {
            // Returns channel 4 as stored.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return aha; }
            // Writes aha directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { aha = value; }
        }

        /// <summary>
        /// 通道5输入
        /// </summary>
        public UInt16 ch5in
        {
            // Returns channel 5 as stored.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ahb; }
            // Writes ahb directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ahb = value; }
        }

        /// <summary>
        /// 通道6输入
        /// </summary>
        public UInt16 ch6in
        {
            // Returns channel 6 as stored.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ahc; }
            // Writes ahc directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ahc = value; }
        }

        /// <summary>
        /// 通道7输入
        /// </summary>
        public UInt16 ch7in
        {
            // Returns channel 7 as stored.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ahd; }
            // Writes ahd directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ahd = value; }
        }

        /// <summary>
        /// 通道8输入
        /// </summary>
        public UInt16 ch8in
        {
            // Returns channel 8 as stored.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ahe; }
            // Writes ahe directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ahe = value; }
        }

        /// <summary>
        /// rx 信号质量
        /// </summary>
        public float rxrssi
        {
            // rxrssi is a float, while remrssi is a byte, so the two signal values have different
            // ranges.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ahf; }
            // Stored unchanged.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ahf = value; }
        }

        /// <summary>
        /// remote信号质量
        /// </summary>
        public Byte remrssi
        {
            // A byte limits the remote signal value to 0 to 255.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ahg; }
            // Writes ahg directly.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ahg = value; }
        }

        /// <summary>
        /// boot到现在经过的时间
        /// </summary>
        public UInt32 timebootms
        {
            // A UInt32 holds up to 4294967295, which is about 49.7 days of milliseconds.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ahh; }
            // Stored as given, with no check that the time only increases.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { ahh = value; }
        }
    }
}
