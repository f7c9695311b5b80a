/*
 * Declares EHCopter state for mission reading and writing and for camera commands. That state is a
 * sequence byte, the last result, and the pending tasks with their busy flags.
 */
namespace PrireRa.Copters
{
  using PrireRa.Geography;
  using PrireRa.Protocols;
  using static PrireRa.Protocols.MAVLink;
  using System.Collections.Concurrent;
  using System.Threading.Tasks;

  /* Mission 专用方法 */
  partial class EHCopter
  {
    #region 处理上传任务

    MissionReader _missionReader;
    MissionWriter _missionWriter;

    #endregion

    /// <summary>
    /// As a byte it holds 0 to 255.
    /// </summary>
    byte _cameraSeq = 0;

    DoCameraCommandResult _result;
    Task<DoCameraCommandResult> _currentTask;
    Task<DoCameraCommandResult> _inquirCurrentTask;
    private bool _isPerformingCameraCommand;
    private bool _cameraFlag;
  }
}
