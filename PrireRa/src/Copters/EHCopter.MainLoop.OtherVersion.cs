/*
 * Gives the nested MainLoop a reference back to its EHCopter and per-loop progress counters for
 * parameter sending.
 */
namespace PrireRa.Copters
{
  using static PrireRa.Protocols.MAVLink;
  using System.Collections.Concurrent;

  partial class EHCopter
  {
    partial class MainLoop
    {
      /// <summary>
      /// The loop has no state of its own from the copter and reaches the copter only through
      /// Owner.
      /// </summary>
      public MainLoop(EHCopter owner)
      {
        this.Owner = owner;
      }


      byte _sendingForSetParam = 0;//0:before sending 1:sending 2:finished
      byte _sendingForGroup = 0;//0:before sending 1:sending 2:finished
      byte _ctnOfGetParamValue = 0;
      /// <summary>
      /// This field belongs to the loop and is separate from EHCopter's own _takeOffAlt field.
      /// </summary>
      float _takeOffAlt;

    }
  }
}
