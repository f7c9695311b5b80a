/*
 * Outcome of a mission read or write; Succeeded is 0, so it is the default value.
 */
namespace PrireRa.Copters
{
    public enum MissionReadWriteResultType
    {
        Canceled = 3,
        Failed = 1,
        Succeeded = 0,
        Timeout = 2
    }
}
