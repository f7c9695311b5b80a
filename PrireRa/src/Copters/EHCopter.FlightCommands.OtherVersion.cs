/*
 * Flight commands for EHCopter, each passed on to the wrapped _internalCopter and mostly sent only
 * for the autopilot type (ApType) that supports them, so calls made with any other type do
 * nothing. Yaw control works out the shorter turning direction before sending CONDITION_YAW.
 * Brake, landing, cancel and ignition all send the same ignition-and-launch packet and differ only
 * in its two byte fields. Takeoff first switches flight mode, then sends a guided waypoint, and
 * micro movement limits distance before sending its command.
 */
using System;
using System.Threading.Tasks;
using PrireRa.Geography;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Devcies.UavInformationServiceDevice;
using PrireRa.Devcies;
using System.Net.NetworkInformation;
using PrireRa.ControlCenterLib;
using PrireRa.ConfigFeature;
using PrireRa.RuntimeLogging;
using PrireRa.Utils;
using System.Runtime.CompilerServices;

namespace PrireRa.Copters
{
	public partial class EHCopter : CopterImplSharedPart, ICopter
	{
		/// <summary>
		/// Both angles are compared on 0–360. Example: Yaw −30 becomes 330; for target 10, (10 −
		/// 330 + 360) % 360 = 40, which is under 180, so dir = 1. A target of 300 gives 330, so dir
		/// = −1.
		/// </summary>
		public async Task UpdateControlYawAsync(float yaw)
		{
			// 当前偏航角，0~360
			float tmpYaw = (this.Yaw > 0) ? this.Yaw : (360 + this.Yaw);
			// 转动方向：顺时针 1 或逆时针 -1，取较短的一边
			float dir = (((yaw - tmpYaw + 360) % 360) < 180) ? 1 : -1;

			await this._internalCopter.DoCommandAsync(MAV_CMD.CONDITION_YAW,
				yaw,            // 偏航角度，0~360
				90,             // 角速度，°/s
				dir,            // 旋转方向
				0, 0, 0, 0);
		}

		public async Task SetCurrentMissionIndexAsync(ushort index)
		{
			if (this._internalCopter != null)
			{
				await this._internalCopter.SetMissionCurrent(index);
			}
		}

		public async Task SetGimbalTrackingTargetModeAsync(Mission mission)
		{
			if (this.ApType == ApType.ArduPilot && this._internalCopter != null)
			{
				// The integer fields are scaled: altitude × 100, latitude and longitude × 10^7,
				// then truncated by the cast. For example, latitude 30.5 is sent as 305000000.
				await this._internalCopter.GeneratePacketAsync(94,
					new mavlink_auto_gimbal_controls_t()
					{
						altitude = (int)(mission.Altitude * 100),
						latitude = (int)(mission.Latitude * 10000000),
						longitude = (int)(mission.Longitude * 10000000),
						auto_gimbal = 1
					});
			}
		}

		public async Task EmergencyBrakeAsync()
		{
			// This and the next two controls are only sent to the PrireRaAP autopilot; with other
			// types the call does nothing.
			if (this.ApType == ApType.PrireRaAP)
			{
				await this._internalCopter.SendPacketAsync(
					new mavlink_auto_ignition_and_launch_controls_t()
					{
						// 对点火启动进行自动控制
						auto_ial = 1,
						// 立即迫降
						start_stop = 1
					});
			}
		}
		public async Task ImmediateLandingAsync()
		{
			if (this.ApType == ApType.PrireRaAP)
			{
				await this._internalCopter.SendPacketAsync(
					new mavlink_auto_ignition_and_launch_controls_t()
					{
						// 对点火启动进行自动控制
						auto_ial = 1,
						// 最高点坠落
						start_stop = 2
					});
			}
		}

		public async Task CancelBrakeAsync()
		{
			if (this.ApType == ApType.PrireRaAP)
			{
				await this._internalCopter.SendPacketAsync(
					new mavlink_auto_ignition_and_launch_controls_t()
					{
						// 对点火启动进行自动控制
						auto_ial = 1,
						// 不执行紧急操控
						start_stop = 0
					});
			}
		}

		/// <summary>
		/// auto_ial is 1 when bAuto is true and 2 otherwise. start_stop is the numeric value of
		/// step, so IgnitionSteps values go out unchanged.
		/// </summary>
		public async Task IgnitionAsync(bool bAuto = true, IgnitionSteps step = IgnitionSteps.Ignition)
		{
			if (this.ApType == ApType.PrireRaAP)
			{
				await this._internalCopter.SendPacketAsync(
					new mavlink_auto_ignition_and_launch_controls_t()
					{
						auto_ial = (byte)(bAuto ? 1 : 2),
						start_stop = (byte)step
					});
			}
		}



		public async Task TakeOffToAsync(float alt, double lat, double lng)
		{
			if (this.ApType == ApType.ArduPilot && this.CopterType == CopterType.MAV_TYPE_QUADROTOR && this._internalCopter != null)
			{
				// The mode change is awaited, followed by a 50 ms pause, before the waypoint is
				// sent.
				await this.SetModeAsync(FlightMode.QLOITER_GUIDEDNOGPS, 2000);
				await Task.Delay(50).ConfigureAwait(false);
				await this._internalCopter.SetGuidedModeWPAsync(
					new TaskTools.Utilities.Locationwp()
					{
						alt = alt,	// 到达位置高度
						id = (int)MAV_CMD.WAYPOINT,
						lat = lat,	// 纬度
						lng = lng,  // 经度
						p2 = 2,     // 高级设置
					}, 1).ConfigureAwait(false);
			}
		}

		public async Task MicroMovementAsync(int direction, float distance)
		{
			if (this._internalCopter != null && this.ApType == ApType.PX4
				&& direction >= 1 && direction <= 4)
			{
				// Distance is clamped to 0–50: 80 becomes 50 and −3 becomes 0. A direction outside
				// 1–4 skips the command entirely.
				if (distance < 0)
				{
					distance = 0;
				}
				else if (distance > 50)
				{
					distance = 50;
				}

				await this._internalCopter.DoCommandAsync(MAV_CMD.DO_MICRO_MOVEMENT,
					direction, distance, 0, 0, 0, 0, 0);
			}
		}
	}
}
