/*
 * Reads MAVLink frames from Connection one at a time, verifies each checksum, and passes each
 * accepted frame to a parser chosen by its message id. ReceivePacketsAsync loops while _commOK and
 * calls ReadPacketAsync for each frame. ReadPacketAsync syncs on the start byte, uses
 * ReadFullyAsync to fill _readBuffer with header, payload and checksum, and returns that same
 * buffer only when the checksum matches. Each accepted frame goes first to PacketReceived, then to
 * its analyser, then to aik, or to UnhandledPacketReceived when its id is unknown. Checksum
 * failures are counted against all complete frames and reported through aih on the UI thread, and
 * the remaining methods build outgoing data-stream and ball-camera messages through
 * GeneratePacketAsync.
 */
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class PrireraCopter : UIOperationDispatcher
    {
        //============ Socket info=============
        #region provide socket information
        public class SocketInfoEventArgs : EventArgs
        {
            /// <summary>
            /// The setters are internal, so only code in this assembly can fill these values before
            /// the event is raised.
            /// </summary>
            public byte SocketM_ID { get; internal set; }
            public byte SocketIndex { get; internal set; }
            public int SocketFloatVal { get; internal set; }
        }

        public event EventHandler<SocketInfoEventArgs> SocketInfoReceived;
        #endregion

        //============Seat info==============
        #region provide seat information
        public class SeatInfoEventArgs : EventArgs
        {
            /// <summary>
            /// These are public fields rather than properties, so any handler can change them for
            /// later handlers.
            /// </summary>
            public byte num;
            public double leftElbow;
            public double rightElbow;
            public double leftPedal;
            public double rightPedal;
            public double stick;
        }

        public event EventHandler<SeatInfoEventArgs> SeatsInfoReceived;
        #endregion

        /// <summary>
        /// Runs until _commOK is false, the link drops, or token is cancelled. Cancellation is
        /// checked only between reads, although the token is also passed into the read itself.
        /// Exceptions from reading and from handling a frame are swallowed, so one bad frame or a
        /// throwing analyser does not end the loop.
        /// </summary>
        private async Task ReceivePacketsAsync(CancellationToken token)
        {
            while (_commOK)
            {
                // The connection is checked before every read. Losing it raises ConnectionBroken
                // once on the UI thread and ends the loop.
                if (!IsConnected)
                {
                    RaiseEventOnUIThread(aig);
                    return;
                }
                if (token.IsCancellationRequested)
                {
                    return;
                }
                try
                {
                    // Null means no usable frame on this pass, for example a non-start byte, a
                    // short read, an oversized length or a checksum mismatch. The loop simply
                    // tries again, so junk bytes are skipped one at a time.
                    byte[] packet = await ReadPacketAsync(token).ConfigureAwait(false);
                    if (packet == null)
                    {
                        continue;
                    }
                    // The array passed here is _readBuffer itself, which the next ReadPacketAsync
                    // call overwrites.
                    PacketReceived?.Invoke(this, new PacketReceivedEventArgs(packet));
                    bool handled = true;
                    try
                    {
                        // Byte 5 of the six-byte header is the message id, the same byte
                        // ReadPacketAsync used to pick the checksum seed.
                        switch (packet[5])
                        {
                            case 0:
                                AnalyzeHeartbeatPacket(packet);
                                break;
                            case 166:
                                AnalyzeRadioPacket(packet);
                                break;
                            case 22:
                                AnalyzeParamValuePacket(packet);
                                break;
                            case 1:
                                AnalyzeSysStatusPacket(packet);
                                break;
                            case 152:
                                AnalyzeMemInfoPacket(packet);
                                break;
                            case 24:
                                AnalyzeGpsRawIntPacket(packet);
                                break;
                            case 33:
                                AnalyzeGlobalPositionIntPacket(packet);
                                break;
                            case 62:
                                AnalyzeNavControllerOutputPacket(packet);
                                break;
                            case 30:
                                AnalyzeAttitudePacket(packet);
                                break;
                            case 74:
                                AnalyzeVfrHudPacket(packet);
                                break;
                            case 35:
                                AnalyzeRCChannelsRawPacket(packet);
                                break;
                            case 27:
                                AnalyzeRawImuPacket(packet);
                                break;
                            case 116:
                                AnalyzeScaledImu2Packet(packet);
                                break;
                            case 150:
                                AnalyzeSensorOffsetsPacket(packet);
                                break;
                            case 253:
                                AnalyzeStatusTextPacket(packet);
                                break;
                            case 77:
                                AnalyzeCommandAckPacket(packet, true);
                                break;
                            case 184:
                                AnalyzeSocketInfoPacket(packet);
                                break;
                            case 185:
                                AnalyzeSeatsInfoPacket(packet);
                                break;
                            case 188:
                                AnalyzeCANProtocolPacket(packet);
                                break;
                            case 131:
                                AnalyzeCommandAckPacket(packet, false);
                                break;
                            case 182:
                                AnalyzeCameraDownStreamPacket(packet);
                                break;
                            case 192:
                                AnalyzeBallCameraTransRpy(packet);
                                break;
                            // Id 190 is parsed as landing-gear data only when IsNewFCS is false;
                            // otherwise it is consumed and still counts as handled. Id 210 is
                            // parsed in both cases.
                            case 190:
                                if (!IsNewFCS)
                                {
                                    AnalyzeLandGearPacket(packet);
                                }
                                break;
                            case 210:
                                AnalyzeLandGearPacket(packet);
                                break;
                            // Id 196 carries gimbal attitude only on fixed-wing types. On other
                            // types it is consumed without any analyser, and PacketHandled still
                            // fires.
                            case 196:
                                if (aptype == MAV_TYPE.FIXED_WING)
                                {
                                    AnalyzeBallCameraTransRpy(packet);
                                }
                                break;
                            default:
                                handled = false;
                                UnhandledPacketReceived?.Invoke(this, new PacketReceivedEventArgs(packet));
                                break;
                        }
                        // PacketHandled fires for every known id, even when a conditional case
                        // skipped its analyser. It does not fire when an analyser throws.
                        if (handled)
                        {
                            aik?.Invoke(this, new PacketReceivedEventArgs(packet));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Reads at most one frame per call into the shared _readBuffer. It returns null instead of
        /// throwing on every failure, including cancellation and a closed connection.
        /// </summary>
        private async Task<byte[]> ReadPacketAsync(CancellationToken token)
        {
            if (!Connection.IsOpen)
            {
                return null;
            }
            int packetLength = 0;
            try
            {
                // Only one byte is read here, so noise before a start byte is dropped byte by byte
                // until the stream is back in sync.
                if (await Connection.ReadAsync(_readBuffer, 0, 1, token) == 0)
                {
                    return null;
                }
                if (_readBuffer[0] != MAVLINK_STX)
                {
                    return null;
                }
                // Fills header bytes 1 to 5; byte 1 holds the payload length used just below.
                if (!await ReadFullyAsync(1, 5, token))
                {
                    return null;
                }
                // The frame size is the six header bytes, the payload and two checksum bytes, so a
                // 9-byte payload gives 6 + 9 + 2 = 17. The size check keeps a long payload from
                // overrunning _readBuffer.
                packetLength = 6 + _readBuffer[1] + 2;
                if (packetLength > _readBuffer.Length)
                {
                    return null;
                }
                if (!await ReadFullyAsync(6, packetLength - 6, token))
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

            ushort receivedCrc = BitConverter.ToUInt16(_readBuffer, packetLength - 2);
            byte messageType = _readBuffer[5];
            // The computed checksum covers everything before the trailing two bytes. Then one
            // per-message seed byte from a table is folded in, so a frame whose id maps to the
            // wrong seed fails the comparison.
            ushort crc = MavlinkCRC.crc_calculate(_readBuffer, packetLength - 2);
            // The old seed table is used for every id when IsNewFCS is false. With IsNewFCS true,
            // it is used only for id 74 when FirmwareVersion is at or below 0x05000001; every
            // other case uses MAVLINK_MESSAGE_CRCS.
            if (!IsNewFCS)
            {
                crc = MavlinkCRC.crc_accumulate(MAVLink.MAVLINK_MESSAGE_OLD_CRCS[messageType], crc);
            }
            else if (FirmwareVersion <= 0x05000001u && _readBuffer[5] == 74)
            {
                crc = MavlinkCRC.crc_accumulate(MAVLink.MAVLINK_MESSAGE_OLD_CRCS[messageType], crc);
            }
            else
            {
                crc = MavlinkCRC.crc_accumulate(MAVLink.MAVLINK_MESSAGE_CRCS[messageType], crc);
            }
            // iDataCount counts every fully read frame and iErrorData counts only the ones that
            // fail the checksum. Both are passed to ErrorDataEvent as a running ratio.
            iDataCount++;
            if (receivedCrc == crc)
            {
                return _readBuffer;
            }
            // For example, after 100 complete frames with 3 mismatches, aih receives (3, 100, id
            // of this frame). Frames dropped before this point, such as oversized ones, appear in
            // neither count.
            iErrorData++;
            ErrorDataEventHandle handler = aih;
            if (handler != null)
            {
                // The lambda reads iErrorData and iDataCount when it runs on the UI thread, so the
                // values it reports may already include later frames.
                RunOnUIThread(() => handler(iErrorData, iDataCount, messageType));
            }
            return null;
        }

        /// <summary>
        /// Keeps reading until count bytes have landed at offset, because a stream read may return
        /// fewer bytes than asked. For example, asking for 5 and receiving 2 then 3 ends with true.
        /// A zero-byte read is taken as end of stream and gives false, leaving the buffer partly
        /// filled.
        /// </summary>
        private async Task<bool> ReadFullyAsync(int offset, int count, CancellationToken token)
        {
            while (count > 0)
            {
                int read = await Connection.ReadAsync(_readBuffer, offset, count, token);
                if (read == 0)
                {
                    return false;
                }
                offset += read;
                count -= read;
            }
            return true;
        }

        /// <summary>
        /// Asks the target sysid/compid to start stream id at hzrate messages per second. The same
        /// request is sent twice, the second only after the first await completes.
        /// </summary>
        public async Task RequestDataStreamAsync(MAV_DATA_STREAM id, byte hzrate)
        {
            mavlink_request_data_stream_t request = new mavlink_request_data_stream_t
            {
                target_system = sysid,
                target_component = compid,
                req_message_rate = hzrate,
                start_stop = 1,
                req_stream_id = (byte)id
            };
            await GeneratePacketAsync(MAVLINK_MSG_ID.REQUEST_DATA_STREAM, request);
            await GeneratePacketAsync(MAVLINK_MSG_ID.REQUEST_DATA_STREAM, request);
        }

        /// <summary>
        /// Sends the same request shape with start_stop and the rate set to 0, which asks the
        /// target to stop the stream; it is also sent twice.
        /// </summary>
        public async Task StopDataStreamAsync(MAV_DATA_STREAM id)
        {
            mavlink_request_data_stream_t request = new mavlink_request_data_stream_t
            {
                target_system = sysid,
                target_component = compid,
                req_message_rate = 0,
                start_stop = 0,
                req_stream_id = (byte)id
            };
            await GeneratePacketAsync(MAVLINK_MSG_ID.REQUEST_DATA_STREAM, request);
            await GeneratePacketAsync(MAVLINK_MSG_ID.REQUEST_DATA_STREAM, request);
        }

        /// <summary>
        /// data must be non-null and at most 8 bytes long, or the copy into the fixed 8-byte
        /// payload throws. Shorter data is zero-padded, and len keeps the real count, so 3 bytes
        /// give a payload of d0, d1, d2, 0, 0, 0, 0, 0 with len 3.
        /// </summary>
        public async Task SendBallCameraDataAsync(byte seq, byte[] data)
        {
            mavlink_ballcam_cmd_t command = new mavlink_ballcam_cmd_t
            {
                seq_info = seq,
                cmd = 82
            };
            byte[] payload = new byte[8];
            Buffer.BlockCopy(data, 0, payload, 0, data.Length);
            command.data = payload;
            command.len = (byte)data.Length;
            await GeneratePacketAsync(mavlink_ballcam_cmd_t.MAVLINK_MSG_ID, command);
        }
    }
}
