/*
 * Creates copters: a real one reached by host name, or a simulated one with demo defaults.
 */
namespace PrireRa.CopterManagement
{
    using PrireRa.Copters;

    public interface ICopterFactory
    {
        ICopter CreateBluetoothCopter(string hostName, string name = "GHOSTDRONE");
        IFakeCopter CreateFakeCopter(string id = "FakeCopter", string name = "Demo Drone");
    }
}
