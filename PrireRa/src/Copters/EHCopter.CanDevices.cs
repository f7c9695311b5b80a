/*
 * Requests load-device information and exchanges request/reply CAN transparent commands with the
 * flight controller, carried in MAVLink ballcam command packets. Outgoing packets are stamped with
 * a rolling sequence number held in _seqIndex. Replies arrive through OnCANDataReceived into
 * HandleCANTransReply, which does one of three things: fills the shared _loadDevices list, resends
 * the request on older flight controllers, or completes a pending request so SendCANDataAsync can
 * return its data. GetLoadDevices depends on this path: it sends one request, waits the full
 * timeout while replies accumulate, then reads the list.
 */
namespace PrireRa.Copters
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Geography;
    using MAVLink = Protocols.MAVLink;


    /// <summary>
    /// Copter
    /// </summary>
    public partial class EHCopter : CopterImplSharedPart
    {

        #region ICopterMissionActions Implementation

        /// <summary>
        /// Gets the devices that are loaded and transferred.
        /// </summary>
        public virtual async Task<IEnumerable<LoadDevice>> GetLoadDevices(int millisecondsTimeout = 5000)
        {
            // Only one collection run exists at a time; a caller arriving while it runs awaits the
            // same task instead of clearing the list again.
            if (_taskForGettingLoads == null || _taskForGettingLoads.IsCompleted)
            {
                _taskForGettingLoads = Task.Run(async () =>
                {
                    // Resets the retry budget that HandleCANTransReply spends on resends, so each
                    // run allows up to five.
                    _retryGetVersion = 0;
                    // Entries come only from replies handled after this point, so the returned
                    // list reflects this run.
                    _loadDevices.Clear();
                    byte[] data = new byte[8];
                    data[0] = 6;

                    if (null != _internalCopter)
                    {
                        // The sequence number cycles: 254 becomes 255, and 255 wraps to 1 rather
                        // than 0.
                        if (this._seqIndex >= 255)
                        {
                            this._seqIndex = 1;
                        }
                        else
                        {
                            this._seqIndex++;
                        }

                        MAVLink.mavlink_ballcam_cmd_t ballcmd = new MAVLink.mavlink_ballcam_cmd_t()
                        {
                            cmd = 50
                        , len = (byte)data.Length
                        , seq_info = this._seqIndex
                        , data = data
                        };
                        await _internalCopter.GeneratePacketAsync(MAVLink.mavlink_ballcam_cmd_t.MAVLINK_MSG_ID, ballcmd);

                        // No reply signal is awaited here; the run always waits the whole timeout,
                        // 5000 ms by default, while replies fill _loadDevices.
                        await Task.Delay(millisecondsTimeout);

                        // GimbalVersion comes from the first sub-firmware entry of the device
                        // whose SNCode is "GB10". If that device is absent or its first entry is
                        // null, GimbalVersion is set to an empty string.
                        LoadDevice gimbal = _loadDevices.FirstOrDefault(x => x.SNCode == "GB10");
                        if (gimbal != null)
                        {
                            SubFirmware sub = gimbal.SubFirmwareVersions.FirstOrDefault();
                            if (sub != null)
                            {
                                this.GimbalVersion = sub.FirmwareVersion;
                                return;
                            }
                        }
                        this.GimbalVersion = string.Empty;
                    }
                });
            }
            // Callers that did not start the run also wait here. ToList hands back a new list, so
            // later replies do not change the caller's result.
            await _taskForGettingLoads;
            return _loadDevices.ToList();
        }

        /// <summary>
        /// Force to replay anti error code. This function will do a reset to replayed anti error code and retransmit it to FC.
        /// </summary>
        /// <param name="isTransferred">if set to <c>true</c> [is transferred].</param>
        /// <param name="millisecondsTimeout">Timeout milliseconds. If timeout, no FC reply and set return value to false.</param>
        /// <returns>Reset and Retransmit was succeeded or not.</returns>
        public virtual async Task<bool> ForceToReplayAntiErrorCode(bool isTransferred, int millisecondsTimeout)
        {
            // With isTransferred the command byte becomes 0x41 + 80 = 0x91, otherwise 0x41.
            // HandleCANTransReply passes either on only when data[2] is at most 1. A length of
            // 0x02 is sent although the buffer holds eight bytes.
            var response = await this.SendCANDataAsync((byte)(0x41 + (isTransferred ? 80 : 0)), new byte[] { 0x00, 0x13, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }, 0x02, new GimbalRequestNReplyContext(), millisecondsTimeout);
            // A null response covers timeout, a failed registration or no connection; success
            // needs the third reply byte to equal 1.
            return response != null && response[2] == 0x01;
        }

        #endregion

        #region CanTrans - MCU Operations

        /// <summary>
        /// Our Copter or Load device reply transparent data (message) to Host GCS, and then this
        /// FCS instance will invoke this method to translate it: record the load device and its
        /// firmware versions, or hand the reply over to the waiting request.
        /// </summary>
        /// <param name="sid">source id</param>
        /// <param name="data">data</param>
        /// <param name="seq">seq</param>
        /// <param name="stuctRpy">struct reply</param>
        protected async Task HandleCANTransReply(uint sid, byte[] data, byte seq, MAVLink.mavlink_ballcam_rpy_t stuctRpy)
        {
            // A reply from source 0x32 or 0x41 whose first byte is 0xFF makes an older flight
            // controller (IsNewFCS false) get the request resent. _retryGetVersion passes for
            // values 0 through 4, giving five resends per GetLoadDevices run.
            if (sid == 0x32 && data[0] == 0xFF)
            {
                if (!IsNewFCS)
                {
                    if (_retryGetVersion++ < 5)
                    {
                        var data1 = new byte[8];
                        var ballcmd = new MAVLink.mavlink_ballcam_cmd_t()
                        {
                            cmd = 50
                        , len = (byte)data1.Length
                        , seq_info = seq
                        , data = data1
                        };

                        // Shift the requesting transmission behind "E_MSG_BALLCAM_RPY arriving"
                        await Task.Delay(200);
                        // The resend reuses the reply's seq instead of advancing _seqIndex.
                        await _internalCopter.GeneratePacketAsync(MAVLink.mavlink_ballcam_cmd_t.MAVLINK_MSG_ID, ballcmd);
                    }
                }
            }
            else if (sid == 0x41 && data[0] == 0xFF)
            {
                // Same retry as the 0x32 branch, and it spends the same counter, so both sources
                // together get five resends.
                if (!IsNewFCS)
                {
                    if (_retryGetVersion++ < 5)
                    {
                        var data1 = new byte[8];
                        var ballcmd = new MAVLink.mavlink_ballcam_cmd_t()
                        {
                            cmd = 50
                        , len = (byte)data1.Length
                        , seq_info = seq
                        , data = data1
                        };

                        // Shift the requesting transmission behind "E_MSG_BALLCAM_RPY arriving"
                        await Task.Delay(200);
                        await _internalCopter.GeneratePacketAsync(MAVLink.mavlink_ballcam_cmd_t.MAVLINK_MSG_ID, ballcmd);
                    }
                }
            }
            else if (!(
                (data[0] == 0x41 || data[0] == 0x91)
                && data[2] > 1)
                )
            {
                // This branch drops 0x41/0x91 replies whose data[2] is above 1. For example,
                // data[0]=0x41 with data[2]=2 is ignored and the waiting SendCANDataAsync times
                // out, while data[2]=1 passes on. A source whose upper nibble is 0xA counts as a
                // transferred load, e.g. 0xA3 & 0xF0 = 0xA0.
                bool isTransferredLoad = (uint)(sid & 0xF0) == 0xA0;
                // Process the data content in cmDataReply
                if (((sid <= 0x3) || isTransferredLoad) && data[0] == 0x32)
                {
                    // Only device reports (first byte 0x32) from sid 0 to 3 or from a transferred
                    // source are parsed; BytesToDevice also yields the firmware string.
                    var newDevice = BytesToDevice(data, out string fwVersion);
                    if (newDevice != null)
                    {
                        // IsTransferred only ever goes from false to true; a parsed true is kept.
                        if (!newDevice.IsTransferred)
                        {
                            newDevice.IsTransferred = isTransferredLoad;
                        }
                        // Copy the (newDevice) status to the corresponding device in the
                        // static DeviceList (_loadDevices)
                        var existingDevice = _loadDevices.FirstOrDefault(x => x.SNCode == newDevice.SNCode);
                        // Devices are matched by SNCode, and the first report of a code adds it to
                        // the list.
                        if (existingDevice == null)
                        {
                            _loadDevices.Add(newDevice);
                            // The sid doubles as the index into SubFirmwareVersions. For example,
                            // sid 2 with Count 4 stores at index 2, while a sid at or above Count
                            // records no version.
                            if (sid < newDevice.SubFirmwareVersions.Count)
                            {
                                var subFirmware = new SubFirmware();
                                // The version string goes to FirmwareVersion for RunningNormal and
                                // to RCVersion for RCVersion; any other state leaves both unset.
                                if (newDevice.State == LoadDeviceState.RunningNormal)
                                {
                                    subFirmware.FirmwareVersion = fwVersion;
                                }
                                else if (newDevice.State == LoadDeviceState.RCVersion)
                                {
                                    subFirmware.RCVersion = fwVersion;
                                }
                                newDevice.SubFirmwareVersions[(int)sid] = subFirmware;
                            }
                        }
                        else
                        {
                            // Checks run in this order. A Bootloader report always overrides the
                            // state. An Unknown existing state accepts any new state. Otherwise
                            // only RunningNormal replaces the state, and an RCVersion report
                            // records its version while keeping the state.
                            if (newDevice.State == LoadDeviceState.Bootloader)
                            {
                                existingDevice.State = LoadDeviceState.Bootloader;
                            }
                            else if (existingDevice.State == LoadDeviceState.Unknown)
                            {
                                existingDevice.State = newDevice.State;
                            }
                            else if (newDevice.State == LoadDeviceState.RunningNormal)
                            {
                                existingDevice.State = newDevice.State;
                                if (sid < existingDevice.SubFirmwareVersions.Count)
                                {
                                    var subFirmware = existingDevice.SubFirmwareVersions[(int)sid];
                                    // The slot can still be null, for instance when the first
                                    // report came from a different sid, so a new entry is created.
                                    if (subFirmware != null)
                                    {
                                        subFirmware.FirmwareVersion = fwVersion;
                                    }
                                    else
                                    {
                                        existingDevice.SubFirmwareVersions[(int)sid] = new SubFirmware() { FirmwareVersion = fwVersion };
                                    }
                                }
                            }
                            else if (newDevice.State == LoadDeviceState.RCVersion)
                            {
                                if (sid < existingDevice.SubFirmwareVersions.Count)
                                {
                                    var subFirmware = existingDevice.SubFirmwareVersions[(int)sid];
                                    if (subFirmware != null)
                                    {
                                        subFirmware.RCVersion = fwVersion;
                                    }
                                    else
                                    {
                                        existingDevice.SubFirmwareVersions[(int)sid] = new SubFirmware() { RCVersion = fwVersion };
                                    }
                                }
                            }
                            // Once any reply marks the device as transferred, the flag stays set.
                            if (!existingDevice.IsTransferred)
                            {
                                existingDevice.IsTransferred = isTransferredLoad;
                            }
                        }
                    }
                }
                else if (data[0] != 0xFF)
                {
                    // Any other reply is routed by its first byte to a pending request; this
                    // matches the IDRequest that SendCANDataAsync registers from the command byte.
                    this.TrySetAsReply(data[0], stuctRpy);
                }
            }
        }

        /// <summary>
        /// Sends the and ReceiveCAN data in async mode.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataLen">The data length.</param>
        /// <param name="context">The context.</param>
        /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
        /// <returns></returns>
        protected async Task<byte[]> SendCANDataAsync(byte cmd, byte[] data, int dataLen, RequestNReplyContext context, int millisecondsTimeout)
        {
            // Without a connection nothing is sent and null is returned.
            if (null != _internalCopter)
            {
                // Shares the counter with GetLoadDevices, with the same 255-to-1 wrap.
                if (this._seqIndex >= 255)
                {
                    this._seqIndex = 1;
                }
                else
                {
                    this._seqIndex++;
                }

                MAVLink.mavlink_ballcam_cmd_t ballcmd = new MAVLink.mavlink_ballcam_cmd_t()
                {
                    cmd = (byte)cmd
                ,
                    len = (byte)dataLen
                ,
                    seq_info = this._seqIndex
                , data = data
                };
                // A timeout of zero or less sends without registering a request, and null is
                // returned.
                if (millisecondsTimeout > 0)
                {
                    // The request and reply IDs are both the command byte, because
                    // HandleCANTransReply hands data[0] to TrySetAsReply.
                    context.IDRequest = (byte)(cmd);
                    context.IDReply = (byte)(cmd);
                    context.RequestDataContext = ballcmd;
                    context.TimeoutMillSeconds = millisecondsTimeout;
                    bool isSucceeded = false;
                    // Signal.Wait blocks its thread, so the wait runs inside Task.Run rather than
                    // on the caller's thread.
                    await Task.Run(async () =>
                    {
                        // If registration fails, the packet is not sent and the method returns
                        // null.
                        if (this._canReqNRlyMgr.TrySetRequest(context))
                        {
                            await _internalCopter.GeneratePacketAsync(MAVLink.mavlink_ballcam_cmd_t.MAVLINK_MSG_ID, ballcmd);
                            if (context.Signal.Wait(context.TimeoutMillSeconds))
                            {
                                isSucceeded = true;
                            }
                            else
                            {
                                // On timeout the pending entry gets a null reply with
                                // timeoutToRemove set.
                                this._canReqNRlyMgr.TrySetReply((byte)context.IDRequest, null, timeoutToRemove: true);
                            }
                        }
                    });
                    // isSucceeded is written inside the lambda and read only after that task has
                    // been awaited.
                    if (isSucceeded)
                    {
                        return context.DataReply;
                    }
                }
                else
                    await _internalCopter.GeneratePacketAsync(MAVLink.mavlink_ballcam_cmd_t.MAVLINK_MSG_ID, ballcmd);
            }
            return null;
        }

        /// <summary>
        /// Handles the <see cref="E:CANTransDataReceived" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="CANDataRepliedEventArgs"/> instance containing the event data.</param>
        protected async void OnCANDataReceived(object sender, CANDataRepliedEventArgs e)
        {
            // Unpacks the reply struct's id, data and seq_info. Because the method is async void,
            // the event raiser does not wait for the handling to finish.
            await HandleCANTransReply(e.RpyStruct.id, e.RpyStruct.data, e.RpyStruct.seq_info, e.RpyStruct);
        }
        #endregion
    }
}
