/*
 * Turns received external-sensor and obstacle-distance packets into events, keeps IsConnected in
 * step with the link while the main loop runs, ends pending camera command waits on timeout, and
 * declares data holders for load devices, gimbal replies and CCU parameter queries.
 * MonitorConnectionAsync starts the main loop with the same cancellation source it polls, so
 * cancelling that source stops both. Each timeout handler writes the shared _result before running
 * its pending task, so the task reads CommandTimeout through the matching getter. The CCU result
 * type pairs a reset event with a cancellation source for a caller waiting on a reply.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PrireRa.Geography;
using PrireRa.Models;
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart
        , ICopter
        , ICopterActions
        , ICopterMissionActions
        , ICopterCommunication
        , ICopterActionsSharedByCopterManager
    {
        /// <summary>
        /// Skips the first 6 bytes of the buffer, the size of a MAVLink v1 header, and reads the
        /// payload as the external sensor struct. It then copies every field into an ExtSensorData
        /// and raises it through RaiseRadarObjectsRecieved.
        /// </summary>
        void AnalyzeExtSensorMsgPacket(byte[] buffer)
        {
            mavlink_ext_sensor_msg_t ext_sensor_msg = MavlinkUtil.ByteArrayToStructure<mavlink_ext_sensor_msg_t>(buffer, 6);
            RaiseRadarObjectsRecieved(new ExtSensorData()
            {
                Data1 = ext_sensor_msg.f_data1,
                Data2 = ext_sensor_msg.f_data2,
                Data3 = ext_sensor_msg.f_data3,
                Data4 = ext_sensor_msg.f_data4,
                SensorType = ext_sensor_msg.sensor_type,
                SensorIndex = ext_sensor_msg.sensor_index,
                SensorHealth = ext_sensor_msg.sensor_health,
                FrameIndex = ext_sensor_msg.frame_index,
                DData = ext_sensor_msg.d_data
            });
        }

        /// <summary>
        /// Uses the same decoding as the external sensor packet, starting at byte 6. It copies the
        /// seven directional distances plus the sensor type and health into an ObstaclesDistance
        /// event.
        /// </summary>
        void AnalyzeObstaclesDistancePacket(byte[] buffer)
        {
            mavlink_obstacles_distance_t obstacles_distance_msg = MavlinkUtil.ByteArrayToStructure<mavlink_obstacles_distance_t>(buffer, 6);
            RaiseObstaclesDistanceReceived(new ObstaclesDistance()
            {
                FrontDistance = obstacles_distance_msg.front_distance,
                LeftFrontDistance = obstacles_distance_msg.left_front_distance,
                RightFrontDistance = obstacles_distance_msg.right_front_distance,
                LeftDistance = obstacles_distance_msg.left_distance,
                RightDistance = obstacles_distance_msg.right_distance,
                LeftBackDistance = obstacles_distance_msg.left_back_distance,
                RightBackDistance = obstacles_distance_msg.right_back_distance,
                SensorType = obstacles_distance_msg.sensor_type,
                SensorHealth = obstacles_distance_msg.sensor_health
            });
        }
        /// <summary>
        /// Passes _ctsMainLoop itself to the loop, so the cancellation that ends connection
        /// monitoring also ends the loop.
        /// </summary>
        private Task RunMainLoop()
            => _mainLoop.RunAsync(_ctsMainLoop);

        /// <summary>
        /// Runs the main loop and keeps IsConnected in step with the link until DisconnectAsync
        /// cancels _ctsMainLoop or Dispose ends the instance.
        /// </summary>
        private async Task MonitorConnectionAsync()
        {
            // The local keeps this monitor bound to the source it started with, even if the field
            // is later assigned a new one.
            var cts = _ctsMainLoop;
            // The loop is started but not awaited until polling ends, so the loop and the
            // IsConnected polling run at the same time.
            var mainLoop = RunMainLoop();
            try
            {
                // Polling stops when the instance is no longer active or the captured source is
                // cancelled, whichever comes first.
                while (_isActive && !cts.IsCancellationRequested)
                {
                    // Copies the inner link state every half second, so IsConnected can lag a real
                    // change by up to about 500 ms.
                    IsConnected = _internalCopter.IsConnected;
                    // Cancelling the token wakes the delay at once with a TaskCanceledException.
                    // The empty catch swallows it, and the method goes on to wait for the loop.
                    await Task.Delay(500, cts.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException) { }
            // This await sits outside the try, so any fault or cancellation exception from the
            // main loop itself is not caught here and reaches the caller.
            await mainLoop.ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the single _result field, which is shared with GetCurrentResult, so it shows
        /// whatever the last writer stored.
        /// </summary>
        DoCameraCommandResult GetInquireResult()
        {
            return _result;
        }

        /// <summary>
        /// The Task argument is not read. If no inquiry is pending, the call does nothing.
        /// Otherwise _result is set first, so that the pending task reads CommandTimeout when it
        /// runs on this thread. Clearing the field afterwards makes a second timeout a no-op.
        /// RunSynchronously needs a task that has not been started, or it throws
        /// InvalidOperationException.
        /// </summary>
        void OnInquireTimeout(Task e)
        {
            if (_inquirCurrentTask != null)
            {
                _result = DoCameraCommandResult.CommandTimeout;
                _inquirCurrentTask.RunSynchronously();
                _inquirCurrentTask = null;
            }
        }

        /// <summary>
        /// Reads the same _result field as GetInquireResult; the two differ only in which pending
        /// task they are used with.
        /// </summary>
        DoCameraCommandResult GetCurrentResult()
        {
            return _result;
        }

        /// <summary>
        /// Works like OnInquireTimeout but for _currentTask: it stores CommandTimeout, runs the
        /// unstarted task inline, and then clears the field so a repeated call does nothing.
        /// </summary>
        void OnCurrentTimeout(Task e)
        {
            if (_currentTask != null)
            {
                _result = DoCameraCommandResult.CommandTimeout;
                _currentTask.RunSynchronously();
                _currentTask = null;
            }
        }

        #region Sucking device

        /// <summary>
        /// Holds one load device's serial code, state, transfer flag and sub-firmware entries.
        /// </summary>
        public class LoadDevice
        {
            #region Properties

            public string SNCode { get; set; }


            public LoadDeviceState State { get; set; }

            public bool IsTransferred { get; set; }

            /// <summary>
            /// The list is get-only and starts with four null slots, so Count is 4 from the start.
            /// Code can assign entries 0 to 3 by index without Add, and any slot never set stays
            /// null.
            /// </summary>
            public List<SubFirmware> SubFirmwareVersions { get; }
                = new List<SubFirmware> { null, null, null, null };

            #endregion
        }

        /// <summary>
        /// Pairs a firmware version string with an RC version string for one sub-firmware slot of a
        /// LoadDevice.
        /// </summary>
        public class SubFirmware
        {
            #region Properties

            public string FirmwareVersion { get; set; }

            public string RCVersion { get; set; }


            #endregion

            #region Constructors

            /// <summary>
            /// Stores both strings as given; null is accepted for either.
            /// </summary>
            public SubFirmware(string version, string rcVer)
            {
                this.FirmwareVersion = version;
                this.RCVersion = rcVer;
            }

            /// <summary>
            /// Leaves both versions null, for callers that fill in the properties afterwards.
            /// </summary>
            public SubFirmware()
            {

            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Matches a gimbal configuration reply to its request by reply id and by the command byte
        /// echoed in the data.
        /// </summary>
        public class GimbalRequestNReplyContext : RequestNReplyContext
        {
            /// <summary>
            /// Returns true only when the reply id equals IDReply and data byte 1 equals
            /// CMD_GET_OR_SET_GIMBAL_CONFIGS. The length check guards that index: a null or
            /// one-byte payload returns false even when the id matches. For example, a two-byte
            /// payload whose second byte is that command and whose id matches returns true.
            /// </summary>
            public override bool IsDone(byte idReply, byte[] dataReply)
            {
                //请求舵机状态返回 CMD_GET_OR_SET_GIMBAL_CONFIGS = 19 0x13执行成功
                if (idReply == this.IDReply && dataReply != null && dataReply.Length >= 2
                    && dataReply[1] == Constants.CMD_GET_OR_SET_GIMBAL_CONFIGS)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// 查询ccu 参数返回结果
        /// </summary>
        public class CCUGettingParamResult
        {
            /// <summary>
            /// 查询结果
            /// </summary>
            public CCUResultType Result { get; set; } = CCUResultType.UnknownError;
            /// <summary>
            /// ccu1配置参数
            /// </summary>
            public CCU1ConfigParam CCU1Param { get; set; }
            /// <summary>
            /// ccu2配置参数
            /// </summary>
            public CCU2ConfigParam CCU2Param { get; set; }
            /// <summary>
            /// ccu2查询信号
            /// </summary>
            internal ManualResetEventSlim CcuGetSignal { get; }

            /// <summary>
            /// Cancelled when the reading ends, which ends the wait for the reply.
            /// </summary>
            internal CancellationTokenSource CcuCreator { get; } = new CancellationTokenSource();

            /// <summary>
            /// The event starts unsignalled, so a caller waiting on CcuGetSignal blocks until code
            /// sets it. Result stays UnknownError unless code overwrites it.
            /// </summary>
            public CCUGettingParamResult()
            {
                this.CcuGetSignal = new ManualResetEventSlim(false);
            }
        }

        /// <summary>
        /// ccu1配置参数
        /// </summary>
        public class CCU1ConfigParam
        {
            #region broadcast

            /// <summary>
            /// 1号风扇是否开启
            /// </summary>
            public bool IsEnabledFan1 { get; set; } = false;
            /// <summary>
            /// 2号风扇是否开启
            /// </summary>
            public bool IsEnabledFan2 { get; set; } = false;
            /// <summary>
            /// 3号风扇是否开启
            /// </summary>
            public bool IsEnabledFan3 { get; set; } = false;
            /// <summary>
            /// 4号风扇是否开启
            /// </summary>
            public bool IsEnabledFan4 { get; set; } = false;
            /// <summary>
            /// 1号电机是否开启光圈
            /// </summary>
            public bool IsEnabledMoto1Aperture { get; set; } = false;
            /// <summary>
            /// 2号电机是否开启光圈
            /// </summary>
            public bool IsEnabledMoto2Aperture { get; set; } = false;
            /// <summary>
            /// 3号电机是否开启光圈
            /// </summary>
            public bool IsEnabledMoto3Aperture { get; set; } = false;
            /// <summary>
            /// 4号电机是否开启光圈
            /// </summary>
            public bool IsEnabledMoto4Aperture { get; set; } = false;
            /// <summary>
            /// 双色白光是否开启
            /// </summary>
            public bool IsEnabledTwoColorsLightForWhite { get; set; } = false;
            /// <summary>
            /// 双色蓝光是否开启
            /// </summary>
            public bool IsEnabledTwoColorsLightForBlue { get; set; } = false;
            /// <summary>
            /// 1号维持灯是否开启
            /// </summary>
            public bool IsEnabledMaintainLight1 { get; set; } = false;
            /// <summary>
            /// 2号维持灯是否开启
            /// </summary>
            public bool IsEnabledMaintainLight2 { get; set; } = false;
            /// <summary>
            /// 1号门灯是否开启
            /// </summary>
            public bool IsEnabledDoor1Lihgt { get; set; } = false;
            /// <summary>
            /// 2号门灯是否开启
            /// </summary>
            public bool IsEnabledDoor2Light { get; set; } = false;
            /// <summary>
            /// 1号电磁铁是否开启
            /// </summary>
            public bool IsEnabledElectromagnet1 { get; set; } = false;
            /// <summary>
            /// 2号电磁铁是否开启
            /// </summary>
            public bool IsEnabledElectromagnet2 { get; set; } = false;
            /// <summary>
            /// 3号电磁铁是否开启
            /// </summary>
            public bool IsEnabledElectromagnet3 { get; set; } = false;
            /// <summary>
            /// 4号电磁铁是否开启
            /// </summary>
            public bool IsEnabledElectromagnet4 { get; set; } = false;
            /// <summary>
            /// 1号光导管是否开启
            /// </summary>
            public bool IsEnabledLightGuideTube1 { get; set; } = false;
            /// <summary>
            /// 2号光导管是否开启
            /// </summary>
            public bool IsEnabledLightGuideTube2 { get; set; } = false;
            #endregion
        }

        public partial class CCU2ConfigParam
        {
            #region broadcast

            /// <summary>
            /// 继电器-1
            /// </summary>
            public bool IsEnabledRelay1 { get; set; } = false;
            /// <summary>
            /// 继电器-2
            /// </summary>
            public bool IsEnabledRelay2 { get; set; } = false;
            /// <summary>
            /// 继电器-3
            /// </summary>
            public bool IsEnabledRelay3 { get; set; } = false;
            /// <summary>
            /// 大灯-1
            /// </summary>
            public bool IsEnabledHeadLight1 { get; set; } = false;
            /// <summary>
            /// 大灯-2
            /// </summary>
            public bool IsEnabledHeadLight2 { get; set; } = false;
            /// <summary>
            /// 顶灯闪灯
            /// </summary>
            public bool IsEnabledFlashingLightOnTop { get; set; } = false;
            /// <summary>
            /// 闪灯-1
            /// </summary>
            public bool IsEnabledFlashingLight1 { get; set; } = false;
            /// <summary>
            /// 闪灯-2
            /// </summary>
            public bool IsEnabledFlashingLight2 { get; set; } = false;
            /// <summary>
            /// 臂灯-红灯-1
            /// </summary>
            public bool IsEnabledArmRedLight1 { get; set; } = false;
            /// <summary>
            /// 臂灯-红灯-2
            /// </summary>
            public bool IsEnabledArmRedLight2 { get; set; } = false;
            /// <summary>
            /// 臂灯-绿灯-1
            /// </summary>
            public bool IsEnabledArmGreenLight1 { get; set; } = false;
            #endregion
        }
    }
}
