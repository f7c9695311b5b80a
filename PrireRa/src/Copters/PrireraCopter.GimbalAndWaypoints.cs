/*
 * Builds MAVLink messages for a camera/gimbal payload, long commands and single mission items, and
 * reads named parameters. The command and mission senders set giveComport, fill a struct from the
 * copter's sysid and compid, and pass it to GeneratePacketAsync. The parameter readers send a read
 * request through SendPacketAsync, then poll the shared param dictionary until an entry for that
 * name appears.
 */
using static PrireRa.Protocols.MAVLink;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TaskTools.Utilities;

namespace PrireRa.Copters
{
	public partial class PrireraCopter : UIOperationDispatcher
	{
		public async Task GimbalControl(byte seq, CameraCommand command, byte ack, byte length, byte[] data)
		{
			mavlink_camera_upstream_info_t upstreamInfo = new mavlink_camera_upstream_info_t
			{
				seq = seq,
				command = (Byte)command,
				ack = ack,
				length = length
			};
			// The payload must be exactly 6 bytes. Any other length, including null, is replaced
			// by six zero bytes rather than truncated or padded.
			if (data != null && data.Length == 6)
			{
				upstreamInfo.data = data;
			}
			else
			{
				var newArray = new byte[6];
				upstreamInfo.data = newArray;
			}
			await GeneratePacketAsync(MAVLINK_MSG_ID.CAMERA_UPSTREAM_INFO, upstreamInfo);
		}

		public async Task<bool> SendPlaneActionAsync(MAV_CMD actionid, float p1 = 0, float p2 = 0, float p3 = 0, float p4 = 0, float p5 = 0, float p6 = 0, float p7 = 0)
		{
			giveComport = true;

			mavlink_command_long_t req = new mavlink_command_long_t()
			{
				target_system = sysid,
				target_component = compid
			};
			// Arm and disarm commands are addressed to component 250 instead of compid.
			if (actionid == MAV_CMD.COMPONENT_ARM_DISARM)
			{
				req.target_component = 250;
			}

			req.command = (UInt16)actionid;
			req.param1 = p1;
			req.param2 = p2;
			req.param3 = p3;
			req.param4 = p4;
			req.param5 = p5;
			req.param6 = p6;
			req.param7 = p7;


			await GeneratePacketAsync(MAVLINK_MSG_ID.COMMAND_LONG, req);
			// The result is true once the packet has been generated; no acknowledgement is
			// awaited.
			return true;
		}

		public async Task SendWpToAsync(Locationwp gotohere, byte autoContinue = 0)
		{
			// Sends the target as mission item 0 with current set to 2. Land sends it with 3,
			// after forcing the command to WAYPOINT.
			await SetWPAsync(gotohere, 0, MAV_FRAME.GLOBAL_RELATIVE_ALT, 2, autoContinue);
		}

		public async Task Land(Locationwp gotohere)
		{

			gotohere.id = (ushort)MAV_CMD.WAYPOINT;

			await SetWPAsync(gotohere, 0, MAV_FRAME.GLOBAL_RELATIVE_ALT, 3, 0);
		}

		public async Task SetWPAsync(Locationwp loc, ushort index, MAV_FRAME frame, byte current, byte autoContinue)
		{
			giveComport = true;

			mavlink_mission_item_t req = new mavlink_mission_item_t()
			{
				target_system = sysid,
				target_component = compid,
				command = loc.id,
				autocontinue = autoContinue,
				current = current,
				frame = (byte)frame,
				x = (float)loc.lat,
				y = (float)loc.lng,
				z = (float)loc.alt,
				param1 = (float)loc.p1,
				param2 = (float)loc.p2,
				param3 = (float)loc.p3,
				param4 = (float)loc.p4,

				seq = index,
			};

			await GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_ITEM, req);
		}

		/// <summary>
		/// return param based on string
		/// </summary>
		public async Task<float> GetParamCoreAsync(String paramName, int millisecondsTimeout = -1)
		{
			if (param.ContainsKey(paramName))
			{
				param[paramName] = null;//防止本地缓存住，需要等底层重新填入有效
			}

			// request a param update
			var param_name = Encoding.ASCII.GetBytes(paramName);
			// Pads the name with zeros to 16 bytes or cuts it to 16. For example, "RTL_ALT"
			// becomes 7 bytes plus 9 zeros.
			Array.Resize(ref param_name, 16);
			var req = new mavlink_param_request_read_t
			{
				param_id = param_name,
				param_index = -1,
				target_component = compid,
				target_system = sysid
			};
			Stopwatch sw = Stopwatch.StartNew();
			float? p = null;
			while (true)
			{
				await SendPacketAsync(req).ConfigureAwait(false);
				// Each round resends the request, then waits up to 3 × 100 ms for a value, plus 50
				// ms. The timeout is checked only between rounds, so it can be overshot. A timeout
				// of -1 waits forever.
				for (int i = 0; i < 3 && (!param.TryGetValue(paramName, out p) || p == null); i++)
				{
					await Task.Delay(100).ConfigureAwait(false);
				}

				if (p != null)
				{
					sw.Stop();
					return param[paramName].Value;
				}

				if (millisecondsTimeout != -1 && sw.ElapsedMilliseconds >= millisecondsTimeout)
				{
					sw.Stop();
					throw new System.TimeoutException("获取参数'" + paramName + "'时超时");
				}

				await Task.Delay(50).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// return param based on string
		/// </summary>
		public async Task<float?> GetParamAsync(String s)
		{
			var param_name = new byte[16];
			// Unlike GetParamCoreAsync, a name longer than 16 bytes makes GetBytes throw instead
			// of being truncated.
			Encoding.ASCII.GetBytes(s, 0, s.Length, param_name, 0);

			var req = new mavlink_param_request_read_t
			{
				param_id = param_name,
				param_index = -1,
				target_component = compid,
				target_system = sysid
			};

			// The cache is not cleared here, so an existing entry returns at once, even when it is
			// null. While disconnected, the loop keeps waiting without sending.
			while (!param.ContainsKey(s))
			{
				if (IsConnected)
					await SendPacketAsync(req).ConfigureAwait(false);

				await Task.Delay(500).ConfigureAwait(false);
			}
			return param[s];
		}
	}
}
