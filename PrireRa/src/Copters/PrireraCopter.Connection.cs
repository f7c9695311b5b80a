/*
 * Handles the MAVLink link for the copter: opening and closing the connection, asking for one
 * mission item, and turning telemetry streams on or off. ConnectAsync sets the shared _commOK flag
 * and then opens the link. DisconnectAsync clears _commOK, which also ends the heartbeat loop. The
 * heartbeat loop sends a packet at least 800 ms apart while connected and counts each send in
 * _dataTimeOut.
 */
using static PrireRa.Protocols.MAVLink;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class PrireraCopter : UIOperationDispatcher
    {
        public async Task SendWpPullAsync(ushort index)
        {
            giveComport = true;
            // Asks the vehicle identified by sysid and compid for mission item number index. Only
            // the send is awaited, not the reply.
            var packet = new mavlink_mission_request_t()
            {
                target_system = sysid,
                target_component = compid,
                seq = index
            };
            await GeneratePacketAsync(MAVLINK_MSG_ID.MISSION_REQUEST, packet);
        }
        public async Task ConnectAsync(CancellationToken token = default)
        {
            // _commOK must be true before SendPackets starts, because loops gated on it exit at
            // once otherwise.
            sendReq = false;
            _commOK = true;
            await Connection.OpenAsync().ConfigureAwait(false);
            // The packet sender is started only after OpenAsync has completed.
            SendPackets(token);
        }

        public async Task DisconnectAsync()
        {
            // Clearing the flag before closing lets the heartbeat loop stop on its next check.
            _commOK = false;
            Connection.Close();
        }

        /// <summary>
        /// 开启遥测数据流
        /// </summary>
        public async Task RequestDataStreamAsync()
        {
            // Each call passes a stream and a rate. EXTENDED_STATUS is requested at 3, and
            // RAW_SENSORS is passed a rate of 0.
            await RequestDatastreamAsync(MAV_DATA_STREAM.EXTENDED_STATUS, 3).ConfigureAwait(false);
            await RequestDatastreamAsync(MAV_DATA_STREAM.EXTRA1, 5).ConfigureAwait(false);
            await RequestDatastreamAsync(MAV_DATA_STREAM.EXTRA2, 3).ConfigureAwait(false);
            await RequestDatastreamAsync(MAV_DATA_STREAM.RC_CHANNELS, 2).ConfigureAwait(false);
            await RequestDatastreamAsync(MAV_DATA_STREAM.RAW_SENSORS, 0).ConfigureAwait(false);
            // POSITION is requested at 5 only for fixed-wing types; for every other type it is
            // stopped below.
            if (aptype == MAV_TYPE.FIXED_WING)
            {
                await RequestDatastreamAsync(MAV_DATA_STREAM.POSITION, 5).ConfigureAwait(false);
            }
            await StopGetDatastreamAsync(MAV_DATA_STREAM.RAW_CONTROLLER).ConfigureAwait(false);
            if (aptype != MAV_TYPE.FIXED_WING)
            {
                await StopGetDatastreamAsync(MAV_DATA_STREAM.POSITION).ConfigureAwait(false);
            }

            await StopGetDatastreamAsync(MAV_DATA_STREAM.EXTRA3).ConfigureAwait(false);

        }
        /// <summary>
        /// 关闭遥测数据流
        /// </summary>
        public async Task StopRequestDataStreamAsync()
        {
            // The ALL stream id covers every stream in a single stop request.
            await StopGetDatastreamAsync(MAV_DATA_STREAM.ALL).ConfigureAwait(false);
        }



        private async Task SendDatastreamAsync(byte rate, byte datastreamid)
        {
            // Maps a numeric stream id to a stream. For example, id 10 with rate 4 requests EXTRA1
            // at 4. Ids not listed, such as 0, 5 or 7, hit the default and send nothing. Note that
            // rate comes before the id in the parameters.
            switch (datastreamid)
            {
                case 2:
                    await RequestDatastreamAsync(MAV_DATA_STREAM.EXTENDED_STATUS, rate).ConfigureAwait(false);
                    break;
                case 3:
                    await RequestDatastreamAsync(MAV_DATA_STREAM.RC_CHANNELS, rate).ConfigureAwait(false);
                    break;
                case 4:
                    await RequestDatastreamAsync(MAV_DATA_STREAM.RAW_CONTROLLER, rate).ConfigureAwait(false);
                    break;
                case 6:
                    await RequestDatastreamAsync(MAV_DATA_STREAM.POSITION, rate).ConfigureAwait(false);
                    break;
                case 10:
                    await RequestDatastreamAsync(MAV_DATA_STREAM.EXTRA1, rate).ConfigureAwait(false);
                    break;
                case 11:
                    await RequestDatastreamAsync(MAV_DATA_STREAM.EXTRA2, rate).ConfigureAwait(false);
                    break;
                case 12:
                    await RequestDatastreamAsync(MAV_DATA_STREAM.EXTRA3, rate).ConfigureAwait(false);
                    break;

                case 1:
                    await RequestDatastreamAsync(MAV_DATA_STREAM.RAW_SENSORS, rate).ConfigureAwait(false);
                    break;
                default:
                    break;
            }
        }

        private async Task SendHeatbeatAsync(mavlink_heartbeat_t htb, CancellationToken token)
        {
            // StartNew with an async lambda yields a nested task. Awaiting it waits only until the
            // lambda's first await, so this method returns while the loop keeps running.
            await Task.Factory.StartNew(async () =>
            {
                while (_commOK && !token.IsCancellationRequested)
                {
                    if (IsConnected)
                    {
                        // Sends only once 800 ms have passed since the last send. Otherwise it
                        // sleeps 100 ms, so sends land roughly every 800 to 900 ms.
                        if (heatbeatSend.AddMilliseconds(800) <= DateTime.Now)
                        {
                            await SendPacketAsync(htb).ConfigureAwait(false);
                            heatbeatSend = DateTime.Now;
                            _dataTimeOut++;
                            // The counter passes 3 on the fourth send, which clears BInitChannel
                            // and sendReq.
                            if (_dataTimeOut > 3)
                            {
                                BInitChannel = false;
                                sendReq = false;
                            }
                        }
                        else
                        {
                            await Task.Delay(100, token).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // The loop ends as soon as the link reports not connected.
                        break;
                    }
                }
            });
        }
    }
}
