/*
 * Notifications a copter raises: telemetry changes, received data streams and heartbeats, mission
 * items, pairing results, sensor readings, file and socket transfer replies, seat data, state
 * changes, system health, battery errors and camera messages. Events typed as plain EventHandler
 * carry no payload. The typed ones pass their data directly, and StateChanged passes both the old
 * and the new CopterState.
 */
namespace PrireRa.Copters
{
    using PrireRa.Models;
    using System;

    public interface ICopterEvents
    {
        event EventHandler AltitudeChanged;
        event EventHandler AttitudeChanged;
        event EventHandler<DataStreamReceivedEventArgs> DataStreamReceived;
        event EventHandler<HeartbeatReceivedEventArgs> HeartbeatReceived;
        event EventHandler LocationChanged;
        event EventHandler<MissionItemReceivedEventArgs> MissionItemReceived;
        event EventHandler<PairingCompletedEventArgs> PairingCompleted;
        event EventHandler SensorDataReceived;
        event EventHandler ScaleImu2Received;
        event EventHandler SensorOffsetsReceived;

        event EventHandler FileTransResultReceived;
        event EventHandler TellCopterResultReceived;
        event EventHandler SocketInfoReceived;
        event EventHandler SeatsInfoReceived;
        event EventHandler EncapsulatedDataReceived;

        event EventHandler<ValueChangedEventArgs<CopterState>> StateChanged;
        event EventHandler<SystemStatusReceivedEventArgs> SystemStatusReceived;

        event EventHandler<BMSErrorsInfo> BatteryErrorOccurred;
        event EventHandler CameraDownStreamReceived;
        event EventHandler CameraStatusChanged; 
    }
}
