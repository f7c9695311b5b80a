/*
 * Exposes a copter's connection, which callers can also replace.
 */
namespace PrireRa.Copters
{
    using PrireRa.Communication;

    public interface ICopterCommunication
    {
        IConnection Connection { get; set; }
    }
}
