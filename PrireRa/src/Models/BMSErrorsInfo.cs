/*
 * Carries one snapshot of battery faults as event data: a raw 64-bit error code beside boolean
 * fault flags and per-alarm BMSAlarmLevelType values, all plain settable properties with no
 * checks. Nothing in the class links the code to the flags, so whoever fills it sets each
 * property. Reset returns the whole object to its default state through reflection, so one
 * instance can be reused after the link closes.
 */
using System;
using System.Reflection;

namespace PrireRa.Models
{
    /// <summary>
    /// The battery faults the battery management system reports: the raw error code, the
    /// single-bit faults as flags and the two-bit alarms as alarm levels.
    /// </summary>
    public class BMSErrorsInfo : EventArgs
    {
        /// <summary>
        /// Reset sets this to 0 along with the faults, since it clears every public instance
        /// property, not only the flags and alarms.
        /// </summary>
        public ulong BMSErrorCode { get; set; }

        /// <summary>
        /// Each boolean flag reads false after construction and again after Reset.
        /// </summary>
        public bool IsBatteryDischargeCurrentOverload { get; set; }

        public bool IsBatteryLow { get; set; }

        public bool IsBatterySingleVoltageLow { get; set; }

        public bool IsBatterySingleVoltageTerribleLow { get; set; }

        public bool IsBatteryTemperatureHigh { get; set; }

        public bool IsBatteryTemperatureLow { get; set; }

        public bool IsBatteryTemperatureWarning { get; set; }

        public bool IsBatteryTerribleLow { get; set; }

        public bool IsBatteryVoltageDifferenceTooLarge { get; set; }

        public bool IsBatteryVoltageDifferenceTooLargeBeforeTakeOff { get; set; }

        public bool IsBatteryVoltageLow { get; set; }

        /// <summary>
        /// Each alarm property starts at the enum member with value 0, an enum's default, and
        /// returns to it after Reset.
        /// </summary>
        public BMSAlarmLevelType IsBatteryAlmAuxFail { get; set; }

        public BMSAlarmLevelType IsBatteryAlmBattDt { get; set; }

        public BMSAlarmLevelType IsBatteryAlmBattDv { get; set; }

        public BMSAlarmLevelType IsBatteryAlmBattOc { get; set; }

        public BMSAlarmLevelType IsBatteryAlmBattOv { get; set; }

        public BMSAlarmLevelType IsBatteryAlmBattUc { get; set; }

        public BMSAlarmLevelType IsBatteryAlmBattUv { get; set; }

        public BMSAlarmLevelType IsBatteryAlmBmuFail { get; set; }

        public BMSAlarmLevelType IsBatteryAlmBsuFault { get; set; }

        public BMSAlarmLevelType IsBatteryAlmBsuOffline { get; set; }

        public BMSAlarmLevelType IsBatteryAlmCellLbk { get; set; }

        public BMSAlarmLevelType IsBatteryAlmCellOt { get; set; }

        public BMSAlarmLevelType IsBatteryAlmCellOv { get; set; }

        public BMSAlarmLevelType IsBatteryAlmCellTbk { get; set; }

        public BMSAlarmLevelType IsBatteryAlmCellUt { get; set; }

        public BMSAlarmLevelType IsBatteryAlmCellUv { get; set; }

        public BMSAlarmLevelType IsBatteryAlmChrgOcs { get; set; }

        public BMSAlarmLevelType IsBatteryAlmChrgOct { get; set; }

        public BMSAlarmLevelType IsBatteryAlmDschOcs { get; set; }

        public BMSAlarmLevelType IsBatteryAlmDschOct { get; set; }

        public BMSAlarmLevelType IsBatteryAlmHallBreak { get; set; }

        public BMSAlarmLevelType IsBatteryAlmHvrelFail { get; set; }

        public BMSAlarmLevelType IsBatteryAlmLeakOc { get; set; }

        public BMSAlarmLevelType IsBatteryAlmPrechrgFail { get; set; }

        public BMSAlarmLevelType IsBatteryAlmVcuOffline { get; set; }

        public BMSAlarmLevelType IsBatteryCommunicationFailure { get; set; }

        public BMSAlarmLevelType IsBatteryVolDv { get; set; }

        public BMSAlarmLevelType IsCurrentSensorError { get; set; }

        public BMSAlarmLevelType IsIICInterfaceTimeout { get; set; }

        public BMSAlarmLevelType IsMOSError { get; set; }

        public BMSAlarmLevelType IsMOSHighTemp { get; set; }

        public BMSAlarmLevelType IsPCUAlarmErr { get; set; }

        public BMSAlarmLevelType IsPCUCommErr { get; set; }

        public BMSAlarmLevelType IsPMUAlarmErr { get; set; }

        public BMSAlarmLevelType IsPMUCommErr { get; set; }

        public BMSAlarmLevelType IsSPIInterfaceTimeout { get; set; }

        public BMSAlarmLevelType IsSampleResisitorHighTemp { get; set; }

        public BMSAlarmLevelType IsSerailPortDownStreamTimeout { get; set; }

        public BMSAlarmLevelType IsSerialPortUpStreamTimeout { get; set; }

        /// <summary>
        /// Clears every fault, as when the link to the copter is closed.
        /// </summary>
        public void Reset()
        {
            // Reflection covers every public instance property, including ones added later, so a
            // new fault needs no change here; EventArgs itself adds none. A property added without
            // a public setter would make SetValue throw.
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Activator.CreateInstance on a value type yields its default, so a bool becomes
                // false, BMSErrorCode becomes 0 and an alarm level becomes its zero value; a
                // reference-type property would become null.
                property.SetValue(this, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null);
            }
        }
    }
}
