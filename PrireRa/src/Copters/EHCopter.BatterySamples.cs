namespace PrireRa.Copters
{
  using static PrireRa.Protocols.MAVLink;
  partial class EHCopter
  {
    int bPerTimes;

    /// <summary>
    /// 速率速度请求的速度数组
    /// </summary>
    readonly int[] tPerTimes = new[]{1000,
            500,
            1000,
            500,
            250,
            200,
            500,
            1000,
            250,
            250,
            250,
            500,
            1000 };

    int v_num = 0;
  }
}
