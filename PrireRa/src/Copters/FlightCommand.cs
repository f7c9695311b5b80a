/*
 * Mission item command codes, stored as ushort in IMission.Command.
 */
namespace PrireRa.Copters
{
    public enum FlightCommand : ushort
    {
        LoiterTime = 0x13,
        LoiterTurns = 0x12,
        Waypoint = 0x10,
        Land = 0x15,
        ReturnToLaunch = 20,
        TakeOff = 0x16
    }
}
