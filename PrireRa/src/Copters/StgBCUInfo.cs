/*
 * Stores one unit's readings within the BCU collection: charge, voltage, current, cell extremes,
 * alarm data, uptime and health. Each property writes through the inherited Set. The unit's
 * position comes from Index in StgInfoBase.
 */
using System;
using PrireRa.Models;

namespace PrireRa.Copters
{
    public class StgBCUInfo : StgInfoBase
    {
        private byte _Soc;
        public byte Soc { get => _Soc; set { Set(ref _Soc, value); } }

        private float _Current;
        private float _Voltage;
        private float _MinCellTemp;
        private float _MaxCellTemp;
        private float _MinCellVolt;
        private float _MaxCellVolt;
        /// <summary>
        /// This is the only field with an explicit start value. Every other reading starts at zero
        /// until it is first assigned.
        /// </summary>
        private BMSAlarmLevelType _AlarmLevel = BMSAlarmLevelType.None;
        public float Voltage
        {
            get => _Voltage;
            set { Set(ref _Voltage, value); }
        }

        public float Current
        {
            get => _Current;
            set { Set(ref _Current, value); }
        }

        public float MinCellTemp
        {
            get => _MinCellTemp;
            set { Set(ref _MinCellTemp, value); }
        }

        public float MaxCellTemp
        {
            get => _MaxCellTemp;
            set { Set(ref _MaxCellTemp, value); }
        }

        public float MinCellVolt
        {
            get => _MinCellVolt;
            set { Set(ref _MinCellVolt, value); }
        }

        public float MaxCellVolt
        {
            get => _MaxCellVolt;
            set { Set(ref _MaxCellVolt, value); }
        }

        public BMSAlarmLevelType AlarmLevel
        {
            get => _AlarmLevel;
            set { Set(ref _AlarmLevel, value); }
        }
        /// <summary>
        /// A 64-bit flag word whose individual bits are not interpreted in this class.
        /// </summary>
        private ulong _AlarmFlag;
        public ulong AlarmFlag { get => _AlarmFlag; set { Set(ref _AlarmFlag, value); } }
        /// <summary>
        /// Uptime is held as a TimeSpan here, while the pack-level class keeps a raw uint
        /// BootTimestamp. Converting between the two is left to whichever code assigns them.
        /// </summary>
        private TimeSpan _BootTimeSpan;

        public TimeSpan BootTimeSpan
        {
            get => _BootTimeSpan;
            set { Set(ref _BootTimeSpan, value); }
        }

        private float _MaxMosTemp;

        public float MaxMosTemp
        {
            get => _MaxMosTemp;
            set { Set(ref _MaxMosTemp, value); }
        }

        private float _MaxSmplResisitorTemp;

        public float MaxSmplResisitorTemp
        {
            get => _MaxSmplResisitorTemp;
            set { Set(ref _MaxSmplResisitorTemp, value); }
        }

        private byte _Health;

        public byte Health
        {
            get => _Health;
            set { Set(ref _Health, value); }
        }
    }
}
