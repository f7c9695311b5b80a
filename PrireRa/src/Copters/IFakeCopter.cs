/*
 * A simulated copter for demos and tests. It offers the full copter surface and lets a caller set
 * state directly. SetProperties takes each field as an optional nullable argument, so one call can
 * name only the fields it sets. The Test methods set the battery level and individual battery
 * fault flags, and the lost-and-recovered contact test takes a timeout that defaults to 10000.
 */
namespace PrireRa.Copters
{
    using PrireRa.Geography;
    using System;

    public interface IFakeCopter : ICopter, ICopterStatus, IVisibleStatus, ILocation, ILocation2D, IAttitude, ICopterEvents, ICopterActions, ICopterActionsSharedByCopterManager, ICopterMissionActions, ICopterCommunication, System.ComponentModel.INotifyPropertyChanged
    {
        void SetProperties(string id = null, double? latitude = null, double? longitude = null, float? altitude = null, string name = null, byte? batteryPer = null, short? heading = null, bool? isConnected = null, float? pitch = null, float? roll = null, byte? satCount = null, float? groundSpeed = null, double? flightDistance = null, double? flightDistance2D = null, TimeSpan? flightTimeSpan = null, GpsFixType? gpsFixType = null);
        void TestBatteryPer(byte value);
        void TestIsBatteryCommunicationFailure(bool value);
        void TestIsBatteryDischargeCurrentOverload(bool value);
        void TestIsBatteryLow(bool value);
        void TestIsBatterySingleVoltageLow(bool value);
        void TestIsBatteryTemperatureHigh(bool value);
        void TestIsBatteryTemperatureLow(bool value);
        void TestIsBatteryTemperatureWarning(bool value);
        void TestIsBatteryVoltageDifferenceTooLarge(bool value);
        void TestIsBatteryVoltageLow(bool value);
        void TestForLosedContactAndRecovered(int timeout = 10000);
    }
}
