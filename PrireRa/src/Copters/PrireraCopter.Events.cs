/*
 * Declares the events a PrireraCopter exposes for incoming telemetry and replies, such as data
 * streams, heartbeats, parameters, sensors, file transfers, camera gimbal data, landing gear and
 * command acks, plus one for packets that are not handled. Handlers are attached from outside. The
 * private helper raises the data-stream event: it snapshots the delegate and passes the call, with
 * the received message ID, to RunOnUIThread from the UIOperationDispatcher base.
 */
using System;
using System.Collections.Concurrent;
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;
using System.Runtime.CompilerServices;

namespace PrireRa.Copters
{
    public partial class PrireraCopter : UIOperationDispatcher
    {

        #region Public Properties

        /// <summary>
        ///收到数据包事件
        /// </summary>
        public event EventHandler<PacketReceivedEventArgs> PacketReceived;

        /// <summary>
        ///接收数据流
        /// </summary>
        public event MyRevEvent ReceiveDataStreamEvent;


        /// <summary>
        ///接收心跳
        /// </summary>
        public event MyEventHandler ReceiveHeartBearEvent;

        /// <summary>
        ///接收参数回应
        /// </summary>
        public event MyEvent ReceiveParamEvent;


        //imu2
        public event MyRevScaleImu2Event ReceiveScaleImu2Event;

        /// <summary>
        ///传感器回应
        /// </summary>
        public event MyRevSensorEvent ReceiveSensorEvent;


        /// <summary>
        ///传感器回应
        /// </summary>
        public event MyRevSensorOffsetsEvent ReceiveSensorOffsetsEvent;

        /// <summary>
        ///告知飞机相关事件的回应
        /// </summary>
        public event MyRevTellCopterResultEvent ReceiveTellCopterResultEvent;

        /// <summary>
        ///接收到的文件传输事件
        /// </summary>
        public event MyRevFileTransResultEvent ReceiveFileTransResultEvent;

        /// <summary>
        ///航点数据封包回应
        /// </summary>
        public event MyRevEncapsulatedDataEvent ReceiveEncapsulatedDataEvent;


        /// <summary>
        ///业务链路查询回应
        /// </summary>
        public event MyRevSocketInfoEvent ReceiveSocketInfoEvent;

        /// <summary>
        ///载具信息查询回应
        /// </summary>
        public event MyRevSeatsInfoEvent ReceiveSeatsInfoEvent;


        /// <summary>
        ///V4-Camera GimbalInfo DownStreamEvent 
        /// </summary>
        public event MyRevCameraDownStreamEvent ReceiveCameraDownStreamEvent;
        /// <summary>
        ///收到Land Gear Event事件
        /// </summary>
        public event EventHandler<LandGearEventArgs> RecievedLandGearEvent;

        /// <summary>
        ///收到sys status事件
        /// </summary>
        public event EventHandler<SysStatusEventArgs> ReceiveSysStatusEvent;

        /// <summary>
        ///收到收到相机数据传输回应事件
        /// </summary>
        public event EventHandler<CameraTransReplyEventArgs> ReceivedCameraTransReplyEvent;


        /// <summary>
        ///收到无法解析的数据包事件
        /// </summary>
        public event EventHandler<PacketReceivedEventArgs> UnhandledPacketReceived;

        /// <summary>
        ///收到收到CommandAck事件
        /// </summary>
        public event EventHandler<CommandAckEventArgs> ReceivedCommandAck;

        /// <summary>
        ///收到收到CANDataReplied事件
        /// </summary>
        public event EventHandler<CANDataRepliedEventArgs> CANDataReplied;

        #endregion

        #region Private


        /// <summary>
        /// Called after a packet is decoded; the attitude parser, for example, calls it with the
        /// MAVLink message ID. NoInlining stops the JIT from inlining it, so it keeps its own stack
        /// frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseReceiveDataStreamEventOnUIThread(byte messageId)
        {
            // Reading the event into a local first means that a handler removed on another thread
            // between the null check and the call cannot cause a call on null.
            MyRevEvent temp = ReceiveDataStreamEvent;
            if (temp != null)
            {
                // The lambda captures the snapshot, so handlers added after this point are not
                // called for this message. When no one has subscribed, nothing is handed to
                // RunOnUIThread.
                RunOnUIThread(() =>
                {
                    temp(this, messageId);
                });
            }
        }

        #endregion
    }
}
