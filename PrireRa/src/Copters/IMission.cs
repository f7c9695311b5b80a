/*
 * One mission item: a flight command, a position, four free parameters and its sequence number in
 * the list.
 */
namespace PrireRa.Copters
{
    public interface IMission
    {
        float Altitude { get; set; }
        FlightCommand Command { get; set; }
        double Latitude { get; set; }
        double Longitude { get; set; }
        float Param1 { get; set; }
        float Param2 { get; set; }
        float Param3 { get; set; }
        float Param4 { get; set; }
        ushort Sequence { get; set; }
    }
}
