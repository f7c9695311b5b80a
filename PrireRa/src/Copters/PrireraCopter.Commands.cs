/*
 * Builds and sends MAVLink-style framed messages to a vehicle: data-stream requests, parameter
 * list requests, COMMAND_LONG commands, rally points, mission items, encapsulated file data and
 * camera frames. Apart from the two waypoint methods at the end, every sender fills a message
 * struct, mostly addressed with the shared sysid and compid, and hands it to GeneratePacketAsync.
 * That method frames it with BuildPacketToSend using the shared sequence byte afb, writes it to
 * Connection and advances afb by 2. The two waypoint methods frame and write on their own but
 * advance afb the same way. IsNewFCS selects both the streams requested and the CRC extra table
 * used in framing.
 */
using PrireRa;
using PrireRa.Communication;
using PrireRa.FileTransfer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PrireRa.Protocols;
using System.Threading;
using static PrireRa.Protocols.MAVLink;
using TaskTools.Utilities;
using TaskTools;

namespace PrireRa.Copters
{
    public partial class PrireraCopter : UIOperationDispatcher
    {
        public byte tellcopter_result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahi;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahi = value;
        }

        public byte filetransmode_result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahj;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahj = value;
        }

        public byte encapsulated_data_result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahk;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahk = value;
        }

        /// <summary>
        /// Read by CheckSocketInfo, which sends this value, max_packet_num, last_max_seq,
        /// packet_count and check_result in one ENCAPSULATED_DATA payload, so all five must be set
        /// before that call.
        /// </summary>
        public ushort min_packet_num
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahl;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahl = value;
        }

        public ushort max_packet_num
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahm;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahm = value;
        }

        public ushort last_max_seq
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahn;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahn = value;
        }

        public byte packet_count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aho;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => aho = value;
        }

        public byte check_result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahp;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahp = value;
        }

        /// <summary>
        /// 飞机舱位信息
        /// 0 -- 为空; 1 -- 有人; 0xFF -- 未获取成功
        /// </summary>
        public byte[] seats
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahq;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahq = value;
        }

        /// <summary>
        /// 飞机有人舱位数量信息
        /// 0xFF -- 未获取成功
        /// </summary>
        public byte filled_seats
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahr;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahr = value;
        }

        public byte cameralength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahs;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahs = value;
        }

        public byte cameracommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aht;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => aht = value;
        }

        public byte cameraresponse
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahu;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahu = value;
        }

        public byte camerastatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahv;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahv = value;
        }

        public bool hasballcamera
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahw;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahw = value;
        }

        public string GimbalVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahx;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahx = value;
        }

        /// <summary>
        /// Target of every write in this file. GeneratePacketAsync catches the exception a null
        /// connection raises, while the two waypoint methods skip the write when it is null.
        /// </summary>
        public IConnection Connection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahy;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => ahy = value;
        }

        /// <summary>
        /// 2D飞行距离
        /// </summary>
        public ushort FlightDistance2D
        {
            // The setter is private, so only code inside this class can change the distance.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ahz;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => ahz = value;
        }

        /// <summary>
        /// Chooses between the two CRC extra tables in BuildPacketToSend and between the
        /// stream-request set and the static-info command in GetCopterDataAsync, so it must be set
        /// before either is used.
        /// </summary>
        public bool IsNewFCS
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aia;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => aia = value;
        }

        public byte Rssi
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aib;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => aib = value;
        }

        /// <summary>
        /// 飞控固件版本号
        /// </summary>
        public uint FirmwareVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aic;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => aic = value;
        }

        /// <summary>
        /// TrimValue
        /// </summary>
        public ushort ChannelTrimValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aid;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => aid = value;
        }

        /// <summary>
        /// 遥控器上下通道最大值
        /// </summary>
        public ushort ChannelMaxValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aie;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => aie = value;
        }

        /// <summary>
        /// 遥控器上下通道最小值
        /// </summary>
        public ushort ChannelMinValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aif;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => aif = value;
        }

        /// <summary>
        /// Only stores the connection and the two flags; nothing is sent and no stream is started
        /// here.
        /// </summary>
        public PrireraCopter(IConnection connection, bool autoSendHeartbeat = true, bool autoRequestData = true)
        {
            Connection = connection;
            _autoSendHeartbeat = autoSendHeartbeat;
            _autoRequestData = autoRequestData;
        }

        /// <summary>
        /// Gets the current data, and requests the extra stream data - gps, extra, position, etc
        /// </summary>
        public async Task GetCopterDataAsync()
        {
            // Task.Yield makes the rest run as a continuation, so the caller gets its Task back
            // before any packet is built; every async method here begins the same way.
            await Task.Yield();
            // Streams are always stopped first, so a repeated call does not leave streams running
            // from the previous configuration.
            await StopAllCopterDataAsync();

            if (IsNewFCS)
            {
                // Streams 3, 6, 10, 11 and 12 are restarted at 20 Hz; streams 0, 2 and 7, stopped
                // above, stay off.
                await RequestSpecialDataAsync(3, 20);
                await RequestSpecialDataAsync(6, 20);
                await RequestSpecialDataAsync(10, 20);
                await RequestSpecialDataAsync(11, 20);
                await RequestSpecialDataAsync(12, 20);
            }
            else
            {
                // On older firmware, data is only requested from this autopilot type, through a
                // TELL_COPTER static-info command; for any other type the method leaves every
                // stream stopped.
                if (apname == MAVLink.MAV_AUTOPILOT.ASCTEC_AIRBUS)
                {
                    await DoCommandAsync(MAVLink.MAV_CMD.TELL_COPTER, (float)tell_copter_params.TELL_COPTER_GET_STATIC_INFO, 1, 0, 0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// 停止发送数据
        /// </summary>
        public async Task StopAllCopterDataAsync()
        {
            // Each stream is stopped by asking for it at rate 0. RequestSpecialDataAsync always
            // sets start_stop to 1, so the rate is the only thing that differs from a start
            // request.
            await Task.Yield();
            //BOOT flight off
            await RequestSpecialDataAsync(0, 0);
            //RADIO Radio signal
            await RequestSpecialDataAsync(2, 0);
            //EXTRA3 AHRS and sensor data
            await RequestSpecialDataAsync(3, 0);
            //EXTENDED_STATUS gps status
            await RequestSpecialDataAsync(6, 0);
            //RC_CHANNELS remote data
            await RequestSpecialDataAsync(7, 0);
            //EXTRA1 
            await RequestSpecialDataAsync(10, 0);
            //EXTRA2
            await RequestSpecialDataAsync(11, 0);
            //Position
            await RequestSpecialDataAsync(12, 0);
        }

        /// <summary>
        /// 请求发送某一特定数据
        /// </summary>
        /// <param name="datastreamid">消息类型</param>
        /// <param name="rate">速率 Hz</param>
        public async Task RequestSpecialDataAsync(byte datastreamid, byte rate)
        {
            await Task.Yield();
            // The request is addressed with the shared sysid and compid, so those must already
            // hold the vehicle's IDs, or the request goes to whatever IDs they currently contain.
            mavlink_request_data_stream_t req2 = new mavlink_request_data_stream_t
            {
                target_system = sysid,
                target_component = compid,
                req_message_rate = rate,
                req_stream_id = datastreamid,
                start_stop = 1 //start
            };

            await GeneratePacketAsync((byte)MAVLink.MAVLINK_MSG_ID.REQUEST_DATA_STREAM, req2);
        }

        /// <summary>
        /// 请求参数列表
        /// </summary>
        /// <returns></returns>
        public async Task GetParamsListAsync()
        {
            await Task.Yield();
            // One request asks for the whole parameter list. Only the request is sent here, and no
            // reply is awaited.
            mavlink_param_request_list_t req4 = new mavlink_param_request_list_t
            {
                target_system = sysid,
                target_component = compid
            };
            await GeneratePacketAsync((byte)MAVLink.MAVLINK_MSG_ID.PARAM_REQUEST_LIST, req4);
        }

        /// <summary>
        /// 获取支持的模式列表
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<KeyValuePair<int, string>> GetModesList()
        {
            // Builds a new list of (enum value, translated name) pairs on every call, so callers
            // may modify the result freely.
            return EnumTranslator.Translate<ac2modes_cn>().ToList();
        }

        /// <summary>
        /// 生成包并加入发送队列
        /// </summary>
        /// <typeparam name="TMavlinkPacket"></typeparam>
        /// <param name="messageType"></param>
        /// <param name="indata"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task GeneratePacketAsync<TMavlinkPacket>(byte messageType, TMavlinkPacket indata)
        {
            await Task.Yield();
            // The current afb is stamped into the frame before it is advanced below, so each frame
            // carries the sequence value it had when it was built.
            var buffer = BuildPacketToSend(IsNewFCS, messageType, indata, afb, mavlinkversion, (byte)MAVLink.MAVLINK_STX.MAVLINK_STX_MAVLINK1);
            // Write failures, including a null Connection, are only written to the debug output
            // and never reach the caller, who cannot tell whether the bytes left.
            try
            {
                await Connection.WriteAsync(buffer, 0, buffer.Length);
            }
            catch (Exception ex2)
            {
                Debug.WriteLine(ex2);
            }
            // The sequence advances by 2 per frame even when the write failed. As a byte it wraps,
            // so 254 becomes 0.
            afb += 2;
            afb &= (byte)255;
        }

        #region 重新定点
        /// <summary>
        /// 设定重试点切返航
        /// </summary>
        /// <param name="location"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetRallyPointAsync(IMission location, byte index = 0, byte count = 1)
        {
            await Task.Yield();
            // Coordinates become degrees times 1e7, rounded half away from zero, so a latitude of
            // 12.5 is sent as 125000000 and a longitude of -0.00000005 as -1.
            mavlink_rally_point_t req54 = new mavlink_rally_point_t
            {
                target_component = compid,
                target_system = sysid,
                alt = (short)location.Altitude,
                lat = (int)(Math.Round(location.Latitude * 1e7, MidpointRounding.AwayFromZero)),
                lng = (int)(Math.Round(location.Longitude * 1e7, MidpointRounding.AwayFromZero)),
                idx = index,
                count = count,
                flags = 7
            };
            // Goes through GeneratePacketAsync, so this shares the sequence counter and silently
            // drops on write failure.
            await GeneratePacketAsync((byte)MAVLink.MAVLINK_MSG_ID.RALLY_POINT, req54);
        }
        #endregion

        /// <summary>
        /// 构建要发送的数据包
        /// </summary>
        /// <typeparam name="TMavlinkPacket"></typeparam>
        /// <param name="isNewFCS"></param>
        /// <param name="messageType"></param>
        /// <param name="indata"></param>
        /// <param name="packetSequence"></param>
        /// <param name="mavlinkversion"></param>
        /// <param name="mavLinkSTX"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] BuildPacketToSend<TMavlinkPacket>(bool isNewFCS, byte messageType, TMavlinkPacket indata, byte packetSequence, byte mavlinkversion = 3, byte mavLinkSTX = 0)
        {
            byte[] data;
            // Only version 3 serialises the struct little-endian; every other value, including 0
            // and 2, uses the big-endian serialiser.
            if (mavlinkversion == 3)
            {
                data = MavlinkUtil.StructureToByteArray(indata);
            }
            else
            {
                data = MavlinkUtil.StructureToByteArrayBigEndian(indata);
            }

            // Frame is 6 header bytes, the payload and 2 checksum bytes. A 10-byte payload gives
            // an 18-byte array with the checksum at indexes 16 and 17.
            byte[] array = new byte[data.Length + 6 + 2];
            // Versions 3 and 0 take the caller's start byte, and version 2 uses 85; any other
            // version leaves index 0 at zero.
            if (mavlinkversion == 3 || mavlinkversion == 0)
            {
                array[0] = mavLinkSTX;
            }
            else if (mavlinkversion == 2)
            {
                array[0] = 85;
            }

            // The length byte holds the payload size modulo 256, so payloads over 255 bytes are
            // not described correctly by the header.
            array[1] = (byte)data.Length;
            array[2] = packetSequence;
            // Source system and component IDs are fixed, so every frame this class builds
            // identifies the same sender regardless of sysid and compid.
            array[3] = 255; //source ID
            array[4] = 190; //component ID

            array[5] = messageType;
            var j = 6;

            foreach (byte field in data)
            {
                array[j] = field;
                j++;
            }

            // Checksum input is the header plus payload, so this length is payload length plus 6.
            ushort Checksum = MavlinkCRC.crc_calculate(array, array[1] + 6);
            if (mavlinkversion == 3 || mavlinkversion == 0)
            {
                // For versions 3 and 0, the per-message extra byte from the table picked by
                // isNewFCS is folded in, so the receiver must use the same table or reject the
                // frame. Version 2 frames skip this step.
                Checksum = MavlinkCRC.crc_accumulate(isNewFCS ? MAVLink.MAVLINK_MESSAGE_CRCS[messageType] : MAVLink.MAVLINK_MESSAGE_OLD_CRCS[messageType], Checksum);
            }

            // The checksum goes out low byte first: 0x1234 is written as 0x34 then 0x12.
            byte ck_a = (byte)(Checksum & 0xFF); // Low byte
            byte ck_b = (byte)((Checksum >> 8) & 0xFF); // High byte

            array[j] = (ck_a); // checksum low
            j++;
            array[j] = (ck_b); // checksum high

            return array;
        }

        /// <summary>
        /// 确认起飞
        /// </summary>
        /// <returns>结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> DoARMAsync(bool armit)
        {
            await Task.Yield();
            // Throws whenever InvokeRequired reports that the calling context is not the
            // dispatcher's own thread.
            if (InvokeRequired)
                throw new Exception("INVOKE on MAIN THREAD");

            try
            {
                if (armit)
                {
                    // Arming sends NAV_TAKEOFF first and then the arm command with param1 = 1.
                    // Both are only queued, so true means sent, not accepted.
                    await DoCommandAsync(MAVLink.MAV_CMD.NAV_TAKEOFF, 0f, 0f, 0f, 0f, 0f, 0f, 0f);

                    await DoCommandAsync(MAVLink.MAV_CMD.COMPONENT_ARM_DISARM, 1, 0f, 0f, 0f, 0f, 0f, 0f);
                    return true;
                }
                // Disarming is the same command with param1 = 0.
                await DoCommandAsync(MAVLink.MAV_CMD.COMPONENT_ARM_DISARM, 0, 0, 0, 0, 0, 0, 0);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Do a motor test
        /// Verify direction is correct?
        /// Verify motor order is correct
        /// </summary>
        /// <param name="motor">标号</param>
        /// <param name="thr_type">1百分比 2pwm</param>
        /// <param name="throttle">油门(无符号数)</param>
        /// <param name="timeout">时间</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> DoMotorTestAsync(int motor, MAVLink.MOTOR_TEST_THROTTLE_TYPE thr_type, int throttle, int timeout)
        {
            await Task.Yield();
            // Motor index, throttle type, throttle and timeout travel as floats in params 1 to 4;
            // integers up to 2^24 convert to float without loss.
            return await DoCommandAsync(MAVLink.MAV_CMD.DO_MOTOR_TEST, motor, (float)thr_type, throttle, timeout, 0, 0, 0);
        }

        /// <summary>
        /// 直接拉起飞机
        /// </summary>
        /// <returns>结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> DoTakeoffAsync()
        {
            await Task.Yield();
            // The takeoff command is sent with all seven params at zero.
            var result = await DoCommandAsync(MAVLink.MAV_CMD.NAV_TAKEOFF, 0, 0, 0, 0, 0, 0, default);

            return result;
        }

        /// <summary>
        /// 中断或恢复低电量返航
        /// </summary>
        /// <returns>结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> DoInterruptOrRecoverLowPowerReturn(bool isInterrupt)
        {
            await Task.Yield();
            // Operation code 8 goes in param2, and param3 is 1 to interrupt or 0 to recover.
            var result = await DoCommandAsync(MAVLink.MAV_CMD.TELL_COPTER,0,8,isInterrupt?1:0, default, default, default, default);
            return result;
        }

        /// <summary>
        /// TELL_COPTER 帮助飞行器传输文件
        /// </summary>
        /// <param name="filetype">文件类型</param>
        /// <param name="operatecode">操作码</param>
        /// <param name="packetnumber">包数量</param>
        /// <param name="filesizelow">数据总大小(低)</param>
        /// <param name="filesizehigh">数据总大小(高)</param>
        /// <param name="crcLow">CRC(低)</param>
        /// <param name="crcHigh">CRC(高)</param>
        /// <returns>结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> SendFileInfoAsync(float filetype,float operatecode,float packetnumber, float filesizelow, float filesizehigh,float crcLow,float crcHigh)
        {
            await Task.Yield();
            // All seven values pass straight into params 1 to 7. Size and CRC travel as separate
            // low and high floats because one float holds integers exactly only up to 2^24, while
            // 16-bit halves always fit.
            var result = await DoCommandAsync(MAVLink.MAV_CMD.TELL_COPTER, filetype, operatecode, packetnumber, filesizelow, filesizehigh, crcLow, crcHigh);
            if (result == false)
            {
                throw new Exception("FileInfo command was rejected.");
            }
            return result;
        }

        /// <summary>
        /// TELL_COPTER 帮助飞行器传输文件
        /// </summary>
        /// <param name="filetransmode">文件传输模式</param>
        /// <returns>结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> SendFileTransModeAsync(float filetransmode)
        {
            await Task.Yield();
            // Only param1 carries the mode; the remaining params are 0.
            var result = await DoCommandAsync(MAVLink.MAV_CMD.TELL_COPTER, filetransmode, default, default, default, default, default, default);
            if (!result)
            {
                throw new Exception("FileTransMode command was rejected.");
            }
            return result;
        }

        /// <summary>        
        ///  0: Specifies the minimum number of packets
        ///  1: Specifies the maximum number of packets
        ///  2: Specifies the maximum frame number of the transmitted file
        ///  3: Number of packets  
        ///  4: Check the flag. 0: Normal; 1: Shortage. = the number of packets     
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SendSocketInfo(ushort min_packet_num, ushort max_packet_num, ushort last_max_seq, byte packet_count, byte check_result)
        {
            await Task.Yield();
            mavlink_encapsulated_data_t crossLayerInformation = new mavlink_encapsulated_data_t
            {
                seqnr = 0,//保持默认，这要发起I控的ImageData==0
                data = "".PadRight(253, ' '),//也是需要填充一个字符串
            };
            //填充内容
            crossLayerInformation.data = $"{(char)min_packet_num}{(char)(min_packet_num>>8)}{(char)max_packet_num}{(char)(max_packet_num>>8)}{(char)last_max_seq}{(char)(last_max_seq>>8)}{(char)packet_count}{(char)check_result}".PadRight(253, ' ');

            await GeneratePacketAsync((byte)MAVLink.MAVLINK_MSG_ID.ENCAPSULATED_DATA, crossLayerInformation);
        }

        /// <summary>
        /// 检查crc 以及 min_packed_num 、max_packed_num 、last_max_seq 、packed_count
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task CheckSocketInfo()
        {
            await Task.Yield();
            // Sends whatever the five properties currently hold; this method neither computes nor
            // checks them.
            await SendSocketInfo(min_packet_num, max_packet_num, last_max_seq, packet_count,check_result);
        }

        /// <summary>
        /// ENCAPSULATED_DATA
        /// </summary>
        /// <param name="seqnr"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SendEncapsulatedData(ushort seqnr, byte[] data)
        {
            await Task.Yield();
            // Here seqnr is the caller's chunk number, which sets these packets apart from the
            // socket-info packet that SendSocketInfo sends with seqnr 0.
            mavlink_encapsulated_data_t crossLayerInformation = new mavlink_encapsulated_data_t
            {
                seqnr = seqnr,//保持默认，这要发起I控的ImageData==0
                data = string.Empty,//也是需要填充一个字符串
            };
            

            //填充内容
            foreach (var item in data)
            {
                crossLayerInformation.data += (char)item;
            }
            // PadRight only lengthens: input shorter than 253 is filled with spaces, and longer
            // input keeps its full length.
            crossLayerInformation.data = crossLayerInformation.data.PadRight(253, ' ');
            await GeneratePacketAsync((byte)MAVLink.MAVLINK_MSG_ID.ENCAPSULATED_DATA, crossLayerInformation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task GetSeatsInfoAsync()
        {
            await Task.Yield();
            // Only sends the TELL_COPTER request with all other params at zero; no reply is read
            // here.
            await DoCommandAsync(MAVLink.MAV_CMD.TELL_COPTER, (float)tell_copter_params.TELL_COPTER_GET_START_POSITION, 0f, 0f, 0f, 0f, 0f, 0f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task SendRenameCommandAsync(FileType fileType)
        {
            // The file type goes in param1 and operation code 2 in param2. The Task<bool> from
            // DoCommandAsync is returned as a plain Task, so the bool is dropped.
            return DoCommandAsync(MAVLink.MAV_CMD.TELL_COPTER, (int)fileType, 2f, 0f, 0f, 0f, 0f, 0f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task SendUseFileCommandAsync()
        {
            // Operation code 7 goes in param2, and every other param is zero.
            return DoCommandAsync(MAVLink.MAV_CMD.TELL_COPTER, 0f, 7f, 0f, 0f, 0f, 0f, 0f);
        }

        /// <summary>
        /// 简易相机参数
        /// </summary>
        /// <param name="seq">相机消息流水号, 从0开始累加</param>
        /// <param name="command">用于转发的 Simple Camera 控制指令，详见《EH216 简易版相机通信协议》</param>
        /// <param name="ack">固定设置为 1</param>
        /// <param name="length">data 参数长度，包含 Cksum 校验位</param>
        /// <param name="data">用于转发的 Simple Camera 参数数组 存放参数和 Cksum 校验位，参数和校验位见《EH216 简易版相机通信协议》。 这里 DATA 用来存放参数字节数据和校验字节。</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task DoCameraAsync(byte seq, CameraCommand command, byte ack = 1, byte length = 2, byte[] data = null)
        {
            await Task.Yield();
            mavlink_extra1_t extra1 = new mavlink_extra1_t();
            // Because length is changed in place, the second byte is length + 6 and the last is
            // length + 3. With the default length 2 this gives 0x55, 8, 0x55, seq, 1, command, 5.
            // Byte arithmetic wraps for lengths of 250 and more.
            byte[] _data = new byte[] { 0x55, length+=6, 0x55, seq, ack, (byte)command, length-=3};
            if (_data.Length < 9)
            {
                // The loop bound 9 - Length is re-read after every resize. Starting from 7 bytes,
                // one zero is appended, and the second pass sees a bound of 1 and stops, leaving 8
                // bytes.
                for (int i = 0; i < (9 - _data.Length); i++)
                {
                    Array.Resize(ref _data, _data.Length + 1);
                    _data[_data.Length - 1] = 0x00;
                }
            }
            foreach (byte b in _data)
            {
                // Bytes are written at the running index var2, so the 8 frame bytes fill var4 from
                // var2's starting value upward.
                extra1.var4[extra1.var2] = b;
                ++extra1.var2;
            }
            // The packet is sent only when var2 has reached exactly 8; it is reset to 0 first, so
            // the packet goes out with var2 at 0.
            if (extra1.var2 == 8)
            {
                //对于发送消息的底层也进行了处理，确保每次发送消息时var[5]=0,在底层处理。
                extra1.var2 = 0;
                await GeneratePacketAsync((byte)MAVLink.MAVLINK_MSG_ID.EXTRA1, extra1);
                
            }
        }

        /// <summary>
        /// Generate and Send mavcommand
        /// 命令长格式编码,主要是对应COMMAND_LONG的结构
        /// internal
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> DoCommandAsync(MAVLink.MAV_CMD actionid, float p1, float p2, float p3, float p4, float p5, float p6, float p7)
        {
            await Task.Yield();
            // The result is always true because it only means the packet was queued, never that
            // the vehicle accepted it.
                mavlink_command_long_t req = new mavlink_command_long_t
                {
                    target_system = sysid,
                    target_component = compid,
                    command = (ushort)actionid,
                    confirmation = 0,

                    param1 = p1,
                    param2 = p2,
                    param3 = p3,
                    param4 = p4,
                    param5 = p5,
                    param6 = p6,
                    param7 = p7
                };

                // Framing, the sequence step and swallowed write errors all come from
                // GeneratePacketAsync, so a failed write still returns true.
                await GeneratePacketAsync((byte)MAVLink.MAVLINK_MSG_ID.COMMAND_LONG, req);

                return true;
        }

        /// <summary>
        /// 设定飞行点切导航(原设计,已禁用)
        /// </summary>
        /// <param name="gotohere"></param>
        /// <param name="autoContinue"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetGuidedModeWPAsync(TaskTools.Utilities.Locationwp gotohere, byte autoContinue = 0)
        {
            await Task.Yield();
            // Only altitude, autocontinue, frame and command are set; every other field keeps its
            // default value.
            mavlink_mission_item_int_t req = new mavlink_mission_item_int_t
            {
                target_system = sysid,
                target_component = compid,
                command = (ushort)MAVLink.MAV_CMD.NAV_WAYPOINT,

                z = (float)gotohere.alt,
                autocontinue = autoContinue, // true
                frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT
            };
            // Bypasses GeneratePacketAsync, so exceptions from WriteAsync reach the caller instead
            // of being logged.
            var buffer = BuildPacketToSend(IsNewFCS, (byte)MAVLink.MAVLINK_MSG_ID.MISSION_ITEM_INT, req, afb, mavlinkversion, (byte)MAVLink.MAVLINK_STX.MAVLINK_STX_MAVLINK1);
            if (Connection != null) await Connection.WriteAsync(buffer, 0, buffer.Length);
            // The sequence still advances by 2 when Connection is null and nothing was written.
            afb += 2;
            afb &= (byte)255;
        }

        /// <summary>
        /// 仅在飞机行进的情况下调用
        /// </summary>
        /// <param name="gotohere"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task SetNewWPAltAsync(TaskTools.Utilities.Locationwp gotohere)
        {
            await Task.Yield();
            mavlink_mission_item_int_t req = new mavlink_mission_item_int_t
            {
                target_system = sysid,
                target_component = compid,
                command = (byte)MAVLink.MAV_CMD.TELL_COPTER,
                param1 = (float)tell_copter_params.TELL_COPTER_B_GUIDED_MODE,
                z = (float)gotohere.alt,
                autocontinue = 0,
                frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT
            };

            // Like SetGuidedModeWPAsync, this writes directly: write errors propagate to the
            // caller, and a null Connection skips the write.
            var buffer = BuildPacketToSend(IsNewFCS, (byte)MAVLink.MAVLINK_MSG_ID.MISSION_ITEM_INT, req, afb, mavlinkversion, (byte)MAVLink.MAVLINK_STX.MAVLINK_STX_MAVLINK1);
            if (Connection != null) await Connection.WriteAsync(buffer, 0, buffer.Length);
            // The sequence advances by 2 whether or not anything was written, keeping afb in step
            // with the other senders.
            afb += 2;
            afb &= (byte)255;
        }
    }
}
