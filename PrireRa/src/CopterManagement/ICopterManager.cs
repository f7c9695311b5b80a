/*
 * Tracks every known copter, a selected subset and a current copter, and runs discovery between
 * StartSearching and StopSearching. The flight actions it inherits are the same ones a single
 * copter offers, so the manager can be directed like one copter.
 */
namespace PrireRa.CopterManagement
{
    using PrireRa.Copters;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    public interface ICopterManager : ICopterActionsSharedByCopterManager
    {
        ObservableCollection<ICopter> AllCopters { get; }

        ICopter Copter { get; }

        bool IsSearching { get; }

        ObservableCollection<ICopter> SelectedCopters { get; }

        void AddOrUpdateCopter(ICopter copter);
        Task<bool> CheckStatusAndFlyToAsync(double lat, double lng);
        void RemoveCopter(ICopter copter);
        void SelectCopter(ICopter copter);
        void StartSearching();
        void StopSearching();
        void UnselectCopter(ICopter copter);
    }
}
