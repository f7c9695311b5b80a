/*
 * Gives the copter its guided-mode takeoff commands, fragmented differential GPS sending, mission
 * start, rally point upload and readback, reset and yaw control, each passed through
 * _internalCopter or the Connection. Rally points are tracked through the RALLY_TOTAL parameter.
 * Upload makes that count match the list before it writes each point. Readback reads the count and
 * then requests points one at a time, waiting each time on _signalGetRallyPoint until it is set
 * with the received point in its UserContext. _seqForSendingDGPS is kept across calls, so every
 * DGPS message gets its own sequence number.
 */
using PrireRa.Enums;
using PrireRa.BO;
using static PrireRa.Protocols.MAVLink;
using PrireRa.Utility.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TaskTools.Utilities;

namespace PrireRa.Copters
{
    public partial class EHCopter : CopterImplSharedPart, 
        ICopter,
        ICopterEvents,
        ICopterActions,
        ICopterActionsSharedByCopterManager ,
        ICopterMissionActions ,
        ICopterCommunication
    {

        #region ICopterActcions, ICopterEvents Implementation

        async Task ICopterActions.SetGuidedModeWPAsync() //一键起飞到定点Guided模式
        {
            // Only the id differs from the non-positioning variant below; altitude and coordinates
            // stay zero.
            await this._internalCopter.SetGuidedModeWPAsync(new Locationwp() { id = 27, alt = 0f, lat = 0d, lng = 0d }, 0).ConfigureAwait( false );
        }

        async Task ICopterActions.SetGuidedModeWPNonAsync() // 一键起飞到不可定位Guided模式
        {
            await this._internalCopter.SetGuidedModeWPAsync(new Locationwp() { id = 28, alt = 0f, lat = 0d, lng = 0d }, 0).ConfigureAwait( false );
        }

        /// <summary>
        /// 分包发送差分GPS数据
        /// </summary>
        /// <param name="message"></param>
        public async Task SendDGPSAsync(byte[] message)
        {
            // Advances the message sequence within 0..254, for example 253 becomes 254 and 254
            // wraps to 0. It advances even for an empty message, which yields no packets.
            if (this._seqForSendingDGPS + 1 >= 255)
            {
                this._seqForSendingDGPS = 0;
            }
            else
            {
                this._seqForSendingDGPS = (byte)(this._seqForSendingDGPS + 1);
            }

            int remainder;
            // Splits the message into 205-byte fragments, for example 500 bytes gives 2 full
            // fragments plus a remainder of 90, so 3 fragments.
            int fullPackets = Math.DivRem(message.Length, 205, out remainder);
            int packetCount = remainder == 0 ? fullPackets : fullPackets + 1;
            var packets = new byte[packetCount][];
            for (int i = 0; i < packetCount; i++)
            {
                // Packs the fragment index into the low four bits and the fragment count above
                // them, for example index 2 of 3 gives 2 | 48 = 50.
                int packetInfo = i | (packetCount << 4);
                byte packetBytes = (i == packetCount - 1 && remainder > 0) ? (byte)remainder : (byte)205;
                // The payload buffer is always 205 bytes, so the last fragment is zero-padded and
                // packet_bytes holds the real length.
                var data = new byte[205];
                Array.Copy(message, i * 205, data, 0, packetBytes);
                var dgps = new mavlink_dgps_t()
                {
                    seq_no = this._seqForSendingDGPS,
                    packet_info = (byte)packetInfo,
                    packet_bytes = packetBytes,
                    data = data
                };
                packets[i] = PrireraCopter.BuildPacketToSend<mavlink_dgps_t>(this.IsNewFCS, 224, dgps, 35, 3, this._internalCopter.MAVLINK_STX);
            }

            // Every fragment is built first and then written one at a time, so they leave in index
            // order.
            foreach (var packet in packets)
            {
                await this.Connection.WriteAsync(packet, 0, packet.Length);
            }
        }

        async Task ICopterMissionActions.StartMissionAsync() // 一键起飞（包括起飞、路径飞行、降落）
        {
            // Sends the start command only in Normal mode with an inner copter present; otherwise
            // the call does nothing.
            if (ApType == ApType.Normal )
            {
                if (this._internalCopter != null)
                {
                    await this._internalCopter.DoCommandAsync(Protocols.MAVLink.MAV_CMD.MISSION_FROM_GROUND_START, 0f, 0f, 0f, 0f, 0f, 0f, 0f);
                }
            }
        }


        async Task<bool> ICopterMissionActions.UploadMissionsAsync(List <IMission> locations) //上传航路点命令
        {
            // The current count is read first so that an unchanged count is not written again.
            var rallyCount = await this._internalCopter.GetParamAsync("RALLY_TOTAL", -1);//获取防护点数量
            if (locations != null && locations.Any())
            {
                var locCount = locations.Count;
                if (rallyCount != locCount)
                {
                    // If the count cannot be changed, no point is sent and the call returns false.
                    await this._internalCopter.SetParamAsync("RALLY_TOTAL", locCount);
                    await Task.Delay(100);
                    rallyCount = await this._internalCopter.GetParamAsync("RALLY_TOTAL", -1);
                    if (rallyCount != locCount)
                    {
                        return false;
                    }
                }
                for (int i = 0; i < locCount; i++)
                {
                    // Each point carries its index and the total; success is reported once all are
                    // sent, without reading them back.
                    await this._internalCopter.SetRallyPointAsync(locations[i], (byte)i, (byte)locCount);
                }
                return true;
            }
            else
            {
                // With a null or empty list, an already-zero count means nothing to clear.
                if (rallyCount == 0)
                {
                    return true;
                }
                await this._internalCopter.SetParamAsync("RALLY_TOTAL", 0f);//清除防护点
            }
            await Task.Delay(100);
            rallyCount = await this._internalCopter.GetParamAsync("RALLY_TOTAL", -1);
            return rallyCount == 0;
        }

        async Task<Tuple<bool, List<IMission>>> ICopterMissionActions.GetMissionsAsync( CancellationToken token ) //获取当前无人机的航路点
        {
            bool flag = false;
            int rallyCount = 0;
            try
            {
                rallyCount = (int)await this._internalCopter.GetParamAsync("RALLY_TOTAL", -1);//获取防护点数量
            }
            catch (TimeoutException)
            {
                // A timeout while reading the count yields failure with a null list rather than an
                // empty one.
                return new Tuple<bool, List<IMission>>(flag, null);
            }

            // The signal is created once and reused by later reads.
            this._signalGetRallyPoint = this._signalGetRallyPoint ?? new PrireRa.Utility.Managers.ManualResetEventSlimEx(false);
            
            var locations = new List<IMission>();
            var rallyRequest = new mavlink_rally_fetch_point_t();
            rallyRequest.target_component = this._internalCopter.compid;
            rallyRequest.target_system = this._internalCopter.sysid;

            for (int i = 0; i < rallyCount; i++)
            {
                rallyRequest.idx = (byte)i;
                // Cleared before each request so that an earlier set cannot satisfy this wait.
                this._signalGetRallyPoint.Reset();
                await this._internalCopter.GeneratePacketAsync(176, rallyRequest); //读取指定的航路点

                // Blocks for up to 3000 ms on a worker thread. On cancellation it forces the loop
                // counter to its end and marks the read as failed.
                await Task.Run(() => 
                {
                    try
                    {
                        flag = this._signalGetRallyPoint.Wait(3000 , token);
                    }
                    catch( OperationCanceledException )
                    {
                        flag = false;
                        i = rallyCount;
                    }
                });

                if (flag)
                {
                    var rallyPoint = this._signalGetRallyPoint.UserContext as Mission;
                    if (rallyPoint != null)
                    {
                        locations.Add(rallyPoint);
                        continue;
                    }
                }
                // A timeout, cancellation or missing point stops the loop, and the points gathered
                // so far are returned.
                break;
            }
            // With zero points the read succeeds with an empty list.
            return new Tuple<bool, List<IMission>>(flag || rallyCount == 0, locations);
        }

        /// <summary>
        /// 重置飞机，并强制收到重启应答
        /// </summary>
        async Task ICopterActions.ResetAsync()
        {
            // The method only awaits sending the reset message and waits for no reply.
            await this._internalCopter.GeneratePacketAsync((byte)209, 
                new mavlink_reset_copter_t()
                {
                reset =1
                });
        }

        async Task ICopterActions.SetYawAsync(float yaw = 360, bool isTrue = false)
        {
            // The yaw angle goes in the first parameter, and isTrue becomes 1 or 0 in the third.
            var result = await this._internalCopter.DoCommandAsync(Protocols.MAVLink.MAV_CMD.CONDITION_YAW, yaw, 0, (isTrue ? 1 : 0),0);
        }
        #endregion

    }
}
