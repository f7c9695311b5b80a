namespace PrireRa.Models
{
    /// <summary>
    /// A power management unit, numbered from 1.
    /// </summary>
    public class PMU
    {
        public int Index { get; set; }
    }

    /// <summary>
    /// A power conversion unit, numbered from 1.
    /// </summary>
    public class PCU
    {
        public int Index { get; set; }
    }

    public class Engine
    {
    }

    public class PowerBattery
    {
    }

    /// <summary>
    /// The battery management system.
    /// </summary>
    public class BMS
    {
    }

    /// <summary>
    /// The battery faults the battery management system reports.
    /// </summary>
    public class BMSErrorsInfo
    {
    }

    public enum BMSAlarmLevelType
    {
        None,
    }

    public enum BMSStateType
    {
    }

    public enum ChargeStateType
    {
    }

    public enum IgnitionStateType
    {
    }
}
