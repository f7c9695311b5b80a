/*
 * Holds pack-level readings together with sixteen StgBCUInfo records. Every scalar property stores
 * its value through the inherited Set. The record list is built once at construction with Index
 * values 1 to 16, and its reference is never replaced. Readers and writers therefore share the
 * same objects.
 */
using System.Collections.Generic;
using PrireRa.Models;

namespace PrireRa.Copters
{
    public class PrireRaSelfDevelopedBcuInfo : EHObservableObject
    {

        private uint _BootTimestamp;
        private float _AverageVol;
        private float _MaxTemp;
        private float _MinTemp;
        /// <summary>
        /// The switch and discharging states are raw 16-bit values whose bits are not decoded in
        /// this class.
        /// </summary>
        private ushort _BCUSwitchState;
        private ushort _BCUDischargingState;
        private BMSStateType _BCUState;
        private byte _HealthScore;
        private BMSAlarmLevelType _AlarmLevel;
        private byte _AlarmIndex;
        public byte AlarmIndex { get => _AlarmIndex; set => Set(ref _AlarmIndex, value); }
        public BMSAlarmLevelType AlarmLevel { get => _AlarmLevel; set => Set(ref _AlarmLevel, value); }
        public byte HealthScore { get => _HealthScore; set => Set(ref _HealthScore, value); }
        public BMSStateType BCUState { get => _BCUState; set => Set(ref _BCUState, value); }
        public ushort BCUDischargingState { get => _BCUDischargingState; set => Set(ref _BCUDischargingState, value); }
        public ushort BCUSwitchState { get => _BCUSwitchState; set => Set(ref _BCUSwitchState, value); }
        public float MinTemp { get => _MinTemp; set => Set(ref _MinTemp, value); }
        public float MaxTemp { get => _MaxTemp; set => Set(ref _MaxTemp, value); }
        public float AverageVol { get => _AverageVol; set => Set(ref _AverageVol, value); }
        public uint BootTimestamp { get => _BootTimestamp; set => Set(ref _BootTimestamp, value); }

        /// <summary>
        /// The four time counters are signed 16-bit values, so each one is limited to -32768
        /// through 32767.
        /// </summary>
        private short _RemainDischargeTime;
        public short RemainDischargeTime { get => _RemainDischargeTime; set => Set(ref _RemainDischargeTime, value); }

        private short _RemainChargeTime;
        public short RemainChargeTime { get => _RemainChargeTime; set => Set(ref _RemainChargeTime, value); }
        private short _AlreadyDischargeTime;
        public short AlreadyDischargeTime { get => _AlreadyDischargeTime; set => Set(ref _AlreadyDischargeTime, value); }

        private short _AlreadyChargeTime;

        public short AlreadyChargeTime
        {
            get => _AlreadyChargeTime;
            set => Set(ref _AlreadyChargeTime, value);
        }

        private ChargeStateType _ChargeState;

        public ChargeStateType ChargeState
        {
            get => _ChargeState;
            set => Set(ref _ChargeState, value);
        }

        /// <summary>
        /// Readonly fixes only the reference. Callers can still add or remove items through
        /// BcuCollection, so the count of sixteen holds only while nobody does.
        /// </summary>
        private readonly List<StgBCUInfo> _BcuCollection =
            new List<StgBCUInfo>()
            {
                new StgBCUInfo() { Index = 1 },
                new StgBCUInfo() { Index = 2 },
                new StgBCUInfo() { Index = 3 },
                new StgBCUInfo() { Index = 4 },
                new StgBCUInfo() { Index = 5 },
                new StgBCUInfo() { Index = 6 },
                new StgBCUInfo() { Index = 7 },
                new StgBCUInfo() { Index = 8 },
                new StgBCUInfo() { Index = 9 },
                new StgBCUInfo() { Index = 10},
                new StgBCUInfo() { Index = 11},
                new StgBCUInfo() { Index = 12},
                new StgBCUInfo() { Index = 13},
                new StgBCUInfo() { Index = 14},
                new StgBCUInfo() { Index = 15},
                new StgBCUInfo() { Index = 16}
            };
        /// <summary>
        /// Every call returns the same list instance, and there is no setter.
        /// </summary>
        public List<StgBCUInfo> BcuCollection { get => _BcuCollection; }
    }
}
