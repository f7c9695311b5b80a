namespace PrireRa.Copters
{
    using PrireRa.Geography;
    using System.ComponentModel;

    /// <summary>
    /// A copter as the program uses it: its status, events, actions, missions and link in one type.
    /// </summary>
    public interface ICopter : ICopterStatus, IVisibleStatus, ILocation, ILocation2D, IAttitude, ICopterEvents, ICopterActions, ICopterActionsSharedByCopterManager, ICopterMissionActions, ICopterCommunication, INotifyPropertyChanged
    {
    }
}
