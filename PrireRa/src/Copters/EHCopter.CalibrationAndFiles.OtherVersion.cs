using PrireRa.Decoder;
using PrireRa.Geography;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Utilities;
using PrireRa.Yumi;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;


#if EH_UWP
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.UI.Core;
#else
using System.Threading.Tasks;

#endif
using System.Timers;
using PrireRa.TencentCos;
using PrireRa.Verifications;
using PrireRa.Yumi.LogDownload;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart, ICopter
    {
        #region MOTOR_TEST_ORDER

        /// <summary>
        /// 开启单个电机
        /// </summary>
        /// <param name="motorNum"></param>
        /// <param name="throttle">电机油门</param>
        /// <param name="timeout">电机转动时间</param>
        /// <returns></returns>
        public async Task MotorTestOrder(int motorNum, int throttle, int timeout)
        {
            if (_internalCopter == null) return;
            await _internalCopter.DoCommandAsync(MAV_CMD.DO_MOTOR_TEST, motorNum, 0, throttle, timeout, 0, 0, 0);
        }

        #endregion

        #region 开机检查传感器

        /// <summary>
        /// 开机检查陀螺仪/磁罗盘/气压计
        /// </summary>
        /// <param name="sensorIndex">1:陀螺仪, 2:磁罗盘, 3:气压计</param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public async Task PrecalibrationGyroscope(int sensorIndex, float x, float y, float z)
        {
            if (_internalCopter == null) return;
            await _internalCopter.DoCommandAsync(MAV_CMD.PREFLIGHT_SET_SENSOR_OFFSETS, sensorIndex, x, y, z, 0, 0, 0);
        }

        #endregion

        #region 全机传感器校准

        /// <summary>
        /// 全机传感器校准(DO_START_QUADCOPTER_CALIBRATION)
        /// </summary>
        /// <returns></returns>
        public async Task PrecalibrationWhole()
        {
            if (_internalCopter == null) return;
            await _internalCopter.DoCommandAsync(MAV_CMD.PREFLIGHT_CALIBRATION, 0, 0, 0, 0, 2, 0, 0);
        }

        #endregion

        #region 站位 6 数法传感器校准

        private bool _bBeginSixSidedCalibration = false;
        private byte _sixSidedCalibrationStep = 0;

        /// <summary>
        /// 全机传感器校准(DO_ACCEPT_MAG_CAL)
        /// </summary>
        /// <returns></returns>
        public async Task PrecalibrationWholeSixSidedMethod(int step)
        {
            if (_internalCopter == null) return;
            if (!_bBeginSixSidedCalibration || step == 0)
            {
                _sixSidedCalibrationStep = 0;
                await _internalCopter.DoCommandAsync(MAV_CMD.PREFLIGHT_CALIBRATION, 0, 0, 0, 0, 1, 0, 0);
                _bBeginSixSidedCalibration = true;
            }
            else
            {
                _sixSidedCalibrationStep++;
                var ack = new mavlink_command_ack_t
                {
                    command = 1,
                    result = _sixSidedCalibrationStep
                };
                await _internalCopter.GeneratePacketAsync(77, ack);
            }
        }

        #endregion

        #region Task






        #endregion


        #region Camera Mount


        #endregion Camera Mount
    }
}
