namespace PrireRa.Models
{
    /// <summary>
    /// A power management unit (battery pack), numbered from 1.
    /// </summary>
    public class PMU
    {
        public int Index { get; set; }
        public bool IsInstalled { get; set; }
        public bool IsInUsed { get; set; }
        public bool IsBadHealthy { get; set; }
        public float Voltage { get; set; }
        public float Current { get; set; }
        public float MAh { get; set; }
        public byte Soc { get; set; }
        public byte Soh { get; set; }
        public ushort Cycle { get; set; }
        public float BoardTemp { get; set; }
        public float CellTemp { get; set; }
        public float AvgCellVoltage { get; set; }
        public float MaxCellVoltage { get; set; }
        public float MinCellVoltage { get; set; }
        public float CellVoltageDiff { get; set; }
        public ushort RemainChargeTime { get; set; }
        public ushort RemainDischargeTime { get; set; }
        public ushort Heartbeat { get; set; }
        public BMSStateType BmsState { get; set; }
        public ChargeStateType ChargeState { get; set; }
        public byte SwitchState { get; set; }
        public BMSAlarmLevelType AlarmLevel { get; set; }
        public uint AlarmBits { get; set; }
    }

    /// <summary>
    /// A power conversion unit, numbered from 1.
    /// </summary>
    public class PCU
    {
        public int Index { get; set; }
        public bool IsBadHealthy { get; set; }
        public float InputVoltage { get; set; }
        public float OutputVoltage { get; set; }
        public float Current { get; set; }
        public float Temperature { get; set; }
        public byte State { get; set; }
    }

    public class Engine
    {
        public float AirPressure { get; set; }
        public float EngineSpeed { get; set; }
        public float FuelPressure { get; set; }
        public float FuelQty { get; set; }
        public float OilPressure { get; set; }
        public float OilTemp { get; set; }
        public float PropellerSpeed { get; set; }
        public float Voltage { get; set; }
        public float WaterTemp { get; set; }
    }

    /// <summary>
    /// The flight battery as the flight controller reports it.
    /// </summary>
    public class PowerBattery
    {
        public float Voltage { get; set; }
        public float Current { get; set; }
        public byte BatteryPer { get; set; }
        public ushort Mah { get; set; }
        public int BatteryVersion { get; set; }
        public short BatteryTemperature { get; set; }
        public ushort BatteryPCBTemp { get; set; }
    }

    /// <summary>
    /// The battery management system.
    /// </summary>
    public class BMS
    {
        public BMSVersionType BMSVersion { get; set; }
        public bool HasBmsError { get; set; }
        public BMSErrorsInfo ErrorsInfo { get; } = new BMSErrorsInfo();
    }

    /// <summary>
    /// The battery management system generation; the later ones decode more alarms. Each
    /// battery maker's system is one generation.
    /// </summary>
    public enum BMSVersionType
    {
        Gen1,
        Gen2,
        Gen3,
        Sichuan = Gen1,
        SheNzhenShengpu = Gen2,
        YiHangUpdated = Gen3,
    }

    /// <summary>
    /// The first BMS generation that takes the newer power-control payload.
    /// </summary>
    public static class BMSActiveMode
    {
        public const BMSVersionType ACTIVE = BMSVersionType.Gen2;
    }

    /// <summary>
    /// An alarm level: a two-bit alarm field gives None (0) to L3_SingleErrorFail (3).
    /// </summary>
    public enum BMSAlarmLevelType
    {
        None = 0,
        L3_SingleErrorFail = 3,
        Noraml = 4,
        BatteryCommunicationFailure = 5,
    }

    public enum BMSStateType
    {
    }

    public enum ChargeStateType
    {
        NoChargingOrRising,
        PreCharge,
        NormalCharging_Precharge,
        ChargeRelay,
        ChargeFET,
        FulledCharging_PostCharge,
        Discharging,
    }

    public enum IgnitionStateType
    {
    }
}
