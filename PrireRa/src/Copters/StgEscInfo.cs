/*
 * Stores one ESC's readings as signed 16-bit values, plus three bool flags for a maximum reached
 * in RPM, ESC temperature or motor temperature. Each setter goes through the inherited Set.
 */
namespace PrireRa.Copters
{
    public class StgEscInfo : StgInfoBase
    {
        private short _Rpm;
        private short _Voltage;
        private short _DCurrent;
        private short _QCurrent;
        private short _TemperatureEsc;
        /// <summary>
        /// This field backs TemperatureMoto even though its spelling differs from the property
        /// name.
        /// </summary>
        private short _TemperautreMoto;
        private bool _IsMaxRpm;
        private bool _IsMaxEscTemp;
        private bool _IsMaxMotoTemp;
        /// <summary>
        /// No scaling is applied, so each property returns exactly the short value that was stored.
        /// </summary>
        public short Rpm
        {
            get => _Rpm;
            set { Set(ref _Rpm, value); }
        }
        public short Voltage
        {
            get => _Voltage;
            set { Set(ref _Voltage, value); }
        }
        public short DCurrent
        {
            get => _DCurrent;
            set { Set(ref _DCurrent, value); }
        }

        public short QCurrent
        {
            get => _QCurrent;
            set { Set(ref _QCurrent, value); }
        }

        public short TemperatureEsc
        {
            get => _TemperatureEsc;
            set { Set(ref _TemperatureEsc, value); }
        }

        public short TemperatureMoto
        {
            get => _TemperautreMoto;
            set { Set(ref _TemperautreMoto, value); }
        }

        public bool IsMaxRpm
        {
            get => _IsMaxRpm;
            set { Set(ref _IsMaxRpm, value); }
        }

        public bool IsMaxMotoTemp
        {
            get => _IsMaxMotoTemp;
            set { Set(ref _IsMaxMotoTemp, value); }
        }

        public bool IsMaxEscTemp
        {
            get => _IsMaxEscTemp;
            set { Set(ref _IsMaxEscTemp, value); }
        }
    }
}
