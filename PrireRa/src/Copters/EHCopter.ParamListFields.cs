/*
 * Declares the flag and the wait handle used while requesting the parameter list.
 */
namespace PrireRa.Copters
{
  using PrireRa.Geography;
  using static PrireRa.Protocols.MAVLink;
  using System.Threading;


  partial class EHCopter
  {
    #region 获取 PrireRa 设备参数

    private bool _isRequestingParamList;
    /// <summary>
    /// Readonly, so it can be assigned only at construction.
    /// </summary>
    private readonly ManualResetEventSlim _signalCcu;

    #endregion
  }
}
