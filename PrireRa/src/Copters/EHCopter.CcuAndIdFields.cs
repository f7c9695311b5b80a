/*
 * Declares the EHCopter state used while reading device parameters. It holds the last result
 * values, a flag marking a read in progress, wait handles for latency and ID replies, and a
 * callback for each parameter.
 */
namespace PrireRa.Copters
{
  using PrireRa.Protocols;
  using static PrireRa.Protocols.MAVLink;
  using System;
  using PrireRa.Utility.Managers;
  using System.Threading;

  partial class EHCopter
  {
    #region 获取 PrireRa 设备参数
    CCUResultType _ccuSetResult;
    bool _isGettingParam;
    CCUGettingParamResult _gettingParamResult;
    /// <summary>
    /// Because the field is readonly, it can be assigned only in a constructor or initializer, so
    /// every caller waits on the same handle instance.
    /// </summary>
    readonly ManualResetEventSlimEx _signalCmmLatency;

    private readonly ManualResetEventSlim _signalForGetCopterId;
    private readonly ManualResetEventSlim _signalForGetFcuId;
    private string _fcuIdTemp;
    private EventHandler<string> _stringReceived;

    /// <summary>
    /// The float argument is nullable, so a callback can report a parameter that has no value.
    /// </summary>
    private Action<string, float?> _GotOneParamCallBack;
    DateTime _startTimeGettingParamList;
    #endregion
  }
}
