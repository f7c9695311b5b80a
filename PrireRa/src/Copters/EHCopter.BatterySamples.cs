/*
 * Declares the state EHCopter keeps for battery sampling: a fixed table of thirteen integers, a
 * sample count, and an index into that table.
 */
namespace PrireRa.Copters
{
  using static PrireRa.Protocols.MAVLink;
  partial class EHCopter
  {
    int _batterySampleCount;

    /// <summary>
    /// The battery percentages that CalcBatteryPer averages.
    /// </summary>
    readonly int[] _batterySamples = new[]{1000,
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

    /// <summary>
    /// Starts at zero, so the first read uses the table's first entry. Valid indexes run from 0 to
    /// 12.
    /// </summary>
    int _batterySampleIndex = 0;
  }
}
