/*
 * Reads and writes a copter's mission list or a single mission; the list calls report a result and
 * accept an optional timeout.
 */
namespace PrireRa.Copters
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface ICopterMissionActions
    {
        Task<MissionReadWriteResult> ReadMissionListAsync(int? millisecondsTimeout = null);
        Task<MissionReadWriteResult> WriteMissionListAsync(IList<IMission> missions, int? millisecondsTimeout = null);
        Task WriteMissionAsync(IMission mission);
    }
}
