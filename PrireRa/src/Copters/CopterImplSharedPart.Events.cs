/*
 * Declares the events the shared copter base class exposes for attitude, location, telemetry, file
 * and camera traffic, battery faults, state and flight-mode changes. Only the declarations live
 * here; C# allows an event to be raised only inside its declaring class, so raising them is left
 * to the class's other members, and subscribers attach from outside.
 */
using PrireRa.Geography;
using PrireRa.Models;
using System;

namespace PrireRa.Copters
{
    public abstract partial class CopterImplSharedPart : EHObservableObject, ILocation, ILocation2D
    {
        /// <summary>
        /// Events typed as plain EventHandler carry no payload type, so a handler must read any new
        /// values from the object itself.
        /// </summary>
        public event EventHandler AttitudeChanged;
        public event EventHandler<DataStreamReceivedEventArgs> DataStreamReceived;        
        public event EventHandler<HeartbeatReceivedEventArgs> HeartbeatReceived;        
        public event EventHandler LocationChanged;        
        public event EventHandler<MissionItemReceivedEventArgs> MissionItemReceived;
        public event EventHandler<PairingCompletedEventArgs> PairingCompleted;       
        public event EventHandler SensorDataReceived;        
        public event EventHandler ScaleImu2Received;        
        public event EventHandler SensorOffsetsReceived;        
        public event EventHandler FileTransResultReceived;        
        public event EventHandler TellCopterResultReceived;        
        public event EventHandler EncapsulatedDataReceived;        
        public event EventHandler SocketInfoReceived;        
        public event EventHandler SeatsInfoReceived;        
        public event EventHandler CameraDownStreamReceived;        
        public event EventHandler CameraStatusChanged;
        /// <summary>
        /// The argument type here is the battery error info type itself rather than an event-args
        /// class.
        /// </summary>
        public event EventHandler<BMSErrorsInfo> BatteryErrorOccurred;
        /// <summary>
        /// Typed with ValueChangedEventArgs so each handler receives the CopterState change in its
        /// arguments; ModeChanged does the same for FlightMode.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<CopterState>> StateChanged;        
        public event EventHandler<ValueChangedEventArgs<FlightMode>> ModeChanged;        
        public event EventHandler<SystemStatusReceivedEventArgs> SystemStatusReceived;       
        public event EventHandler<TargetPositionEventArgs> TargetPositionChanged;        
        public event EventHandler<BatteryCommunicationFailedEventArgs> BatteryCommunicationFailed;

    }
}
