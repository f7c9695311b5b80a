/*
 * Read model of a copter: position and attitude through the inherited interfaces, plus speeds,
 * flight time and distance, battery-driven return and landing flags, raw channel values, firmware
 * and connection details, mission progress, file and socket transfer results, seat data, camera
 * and gimbal details, and raw magnetometer and accelerometer readings. Most flight members are
 * read-only. Transfer results, camera fields and sensor readings also have setters, so code
 * outside the copter can write them.
 */
namespace PrireRa.Copters
{
    using PrireRa.Geography;
    using System;
    using System.Runtime.CompilerServices;

    public interface ICopterStatus : IVisibleStatus, ILocation, ILocation2D, IAttitude
    {
        float AirSpeed { get; }
        bool CanTakeOff { get; }
        bool LowBatteryLand { get; }
        bool LowBatteryReturn { get; }
        float CanFlyTime { get; }
        float ReturnTime { get; }
        float LandTime { get; }
        bool MissionOK { get; }

        bool OnTheGround { get; }
        bool IsTakingOff { get; }
        bool ReturnFinished { get; }

        bool ReturnLanding { get; }

        /// <summary>
        /// Unlike the neighbouring return flags, this one is settable from outside.
        /// </summary>
        bool ReturnLandingAcceptsRollPitchControl { get; set; }

        ushort Channel1 { get; }
        ushort Channel2 { get; }
        ushort Channel3 { get; }
        ushort Channel4 { get; }
        ushort Channel5 { get; }
        ushort Channel6 { get; }
        ushort Channel7 { get; }
        ushort Channel8 { get; }
        ushort CurrentMissionSeq { get; }
        /// <summary>
        /// Nullable, so an unknown version stays distinct from version 0.
        /// </summary>
        uint? FirmwareVersion { get; }
        string FirmwareVersionText { get; }
        double FlightDistance { get; }
        double FlightDistance2D { get; }
        TimeSpan FlightTimeSpan { get; }
        float GroundSpeed { get; }
        bool HasSwitchedToGpsMode { get; }
        ulong HeartbeatCount { get; }
        bool IsAbsolutelyConnected { get; }
        bool IsCheckingConnection { get; set; }
        bool IsConnected { get; }
        bool IsGpsAccurate { get; }
        bool IsUnlocked { get; }
        /// <summary>
        /// Nullable, so an unknown mission count stays distinct from an empty mission.
        /// </summary>
        ushort? MissionCount { get; }
        CopterState State { get; }
        string StatusText { get; }
        ILocation TakeOffPoint { get; }
        string UniqueId { get; }       

        byte Tellcopter_Result { get; set; }
        byte Filetransmode_Result { get; set; }
        byte Encapsulated_Data_Result { get; set; }
        UInt16 Min_Packet_Num { get; set; }
        UInt16 Max_Packet_Num { get; set; }
        UInt16 Last_Max_Seq { get; set; }
        byte Packet_Count { get; set; }
        byte SocketInfo_Check_Result { get; set; }
        byte[] Seats { get; set; }
        byte Filled_Seats { get; set; }

        byte CameraLength { get; set; }
        CameraCommand CameraCommand { get; set; }
        CameraResponseType CameraResponse { get; set; }
        CameraStatusType CameraStatus { get; set; }
        bool HasBallCamera { get; set; }
        String GimbalVersion { get; set; }

        PrireRaCopterType CopterType { get; }

        short MagX { get; set; }
        short MagY { get; set; }
        short MagZ { get; set; }
        /// <summary>
        /// The second magnetometer and accelerometer sets mirror the first; the magnetometer
        /// offsets are floats, unlike the short raw readings.
        /// </summary>
        short MagX2 { get; set; }
        short MagY2 { get; set; }
        short MagZ2 { get; set; }
        float MagOftX { get; set; }
        float MagOftY { get; set; }
        float MagOftZ { get; set; }
        short AccX { get; set; }
        short AccY { get; set; }
        short AccZ { get; set; }
        short AccX2 { get; set; }
        short AccY2 { get; set; }
        short AccZ2 { get; set; }
    }
}
