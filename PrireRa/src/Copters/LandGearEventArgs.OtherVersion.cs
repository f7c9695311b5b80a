/*
 * Event data for a landing-gear message: the packet sequence, system ID, component ID and a signed
 * state command, all fixed by the constructor because the setters are private.
 */
using System;

namespace PrireRa.Copters
{
    public partial class PrireraCopter
    {
        public class LandGearEventArgs : EventArgs
        {
            public byte Seq { get; private set; }
            public byte SysId { get; private set; }
            public byte CompId { get; private set; }

            public sbyte StateCmd { get; private set; }

            public LandGearEventArgs(byte seq, byte sysId, byte compId, sbyte stateCmd)
            {
                this.Seq = seq;
                this.SysId = sysId;
                this.CompId = compId;
                this.StateCmd = stateCmd;
            }
        }
    }
}
