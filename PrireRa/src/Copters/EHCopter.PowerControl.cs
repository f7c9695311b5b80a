/*
 * Sends a power command for the EH117 and EH117B copters to the inner copter as one STG_POWER_CTRL
 * MAVLink command, with each parameter taken from a fixed seven-character sequence. When the
 * battery management system reports a version at or above ACTIVE, every command has a sequence.
 * Below ACTIVE only PowerOn has one, and the other commands throw NotSupportedException. Other
 * copter types, or a missing inner copter, return at once with nothing sent.
 */
using static PrireRa.Protocols.MAVLink;
using PrireRa.Models;
using System;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    public partial class EHCopter
    {
        private async Task InternalPowerCtrl(PowerCommands comm)
        {
            // Because && binds tighter than ||, this returns when the inner copter is null or when
            // the type is neither EH117 nor EH117B.
            if (_internalCopter == null || CopterType != PrireRaCopterType.EH117 && CopterType != PrireRaCopterType.EH117B) { return; }

            // There is no default case, so a command with no case here completes without sending
            // anything.
            switch (comm)
            {
                case PowerCommands.PowerOn:
                    {
                        if (this.BMS.BMSVersion >= BMSActiveMode.ACTIVE) // 原指令兼容存在BUG，故部署该临时方案
                        {
                            // ToCharArray turns each escape into one char, and each char goes to
                            // one command parameter by its code value.
                            var p = "\x05\x01\xFF\0\0\0\xFF".ToCharArray();
                            // The last argument is the literal 255, which equals p[6] here, so the
                            // command carries the same values as the sequence.
                            await _internalCopter.DoCommandAsync(MAV_CMD.STG_POWER_CTRL, p[0], p[1], p[2], p[3], p[4], p[5], 255);
                        }
                        else
                        {
                            // On the pre-ACTIVE path all seven chars are passed unchanged.
                            var p = "\x05\x01\x00\x01\x00\x00\x00".ToCharArray();
                            await _internalCopter.DoCommandAsync(MAV_CMD.STG_POWER_CTRL, p[0], p[1], p[2], p[3], p[4], p[5], p[6]);
                        }
                        break;
                    }

                case PowerCommands.PowerOff:
                    if (this.BMS.BMSVersion >= BMSActiveMode.ACTIVE)
                    {
                        var p = "\x05\x01\xFF\0\0\0\xFF".ToCharArray();
                        await _internalCopter.DoCommandAsync(MAV_CMD.STG_POWER_CTRL, p[0], p[1], p[2], p[3], p[4], p[5], 255);
                    }
                    else
                    {
                        // Callers on an older battery management version get this exception
                        // instead of a silent no-op, so they must catch it.
                        throw new NotSupportedException("指令不兼容");//指令不兼容
                    }
                    break;

                case PowerCommands.PowerIdles:
                    if (this.BMS.BMSVersion >= BMSActiveMode.ACTIVE)
                    {
                        var p = "\x05\x02\xFF\0\0\0\xFF".ToCharArray();
                        await _internalCopter.DoCommandAsync(MAV_CMD.STG_POWER_CTRL, p[0], p[1], p[2], p[3], p[4], p[5], p[6]);
                    }
                    else
                    {
                        throw new NotSupportedException("指令不兼容");//指令不兼容
                    }
                    break;

                case PowerCommands.PowerWakeUp:

                    if (this.BMS.BMSVersion >= BMSActiveMode.ACTIVE)
                    {
                        var p = "\x05\x01\xFF\0\0\0\xFF".ToCharArray();
                        await _internalCopter.DoCommandAsync(MAV_CMD.STG_POWER_CTRL, p[0], p[1], p[2], p[3], p[4], p[5], p[6]);
                    }
                    else
                    {
                        throw new NotSupportedException("指令不兼容");//指令不兼容
                    }
                    break;

                case PowerCommands.PmuDown:
                    if (this.BMS.BMSVersion >= BMSActiveMode.ACTIVE)
                    {
                        // This sequence differs from the others in its fourth char, and the
                        // seventh argument is again the literal 255.
                        var p = "\x05\x04\x00\x04\x00\x00\xFF".ToCharArray();
                        await _internalCopter.DoCommandAsync(MAV_CMD.STG_POWER_CTRL, p[0], p[1], p[2], p[3], p[4], p[5], 255);
                    }
                    else
                    {
                        throw new NotSupportedException("指令不兼容");//指令不兼容
                    }
                    break;
            }
        }
    }
}
