/*
 * Holds per-component MAVLink state and sends control, reboot and parameter messages to the
 * vehicle. The manual-control methods pick a message layout from the flight-controller flags, and
 * channels that aren't passed fall back to the last received input values. ReadParamAsync waits
 * until the shared param dictionary contains the requested name, and GetIDAsync builds on it by
 * reading four parameters and packing their bytes into a GUID string.
 */
using PrireRa.Protocols;
using static PrireRa.Protocols.MAVLink;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
  public partial class PrireraCopter : UIOperationDispatcher
  {
    public partial class MAVState
    {
      public byte Compid { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      public Dictionary<string, float> Param { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      public byte[][] Packets { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      public int[] Packetseencount { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      public MAV_TYPE Aptype { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
      public MAV_AUTOPILOT Apname { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }

    public async Task RebootAsync(bool bootloaderMode = false)
    {
      // In MAVLink, a first parameter of 1 asks the autopilot to reboot, and 3 to reboot and
      // stay in the bootloader.
      await DoCommandAsync(MAV_CMD.PREFLIGHT_REBOOT_SHUTDOWN, bootloaderMode ? 3 : 1, 0, 0, 0, 0, 0, 0);
    }

    /// <summary>
    /// A channel left null reuses its current input value chNin. For channels 1–4, 6 and 7 an input
    /// of zero becomes ChannelTrimValue, so ch1 null with ch1in 0 sends ChannelTrimValue, and ch1in
    /// 1500 sends 1500. Channels 5 and 8 pass their input through even when it is zero.
    /// </summary>
    public async Task DoManualControlAsync(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null, ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null, ushort? ch9 = null, ushort? ch10 = null, ushort? ch11 = null, ushort? ch12 = null, ushort? ch13 = null, ushort? ch14 = null, ushort? ch15 = null, ushort? ch16 = null)
    {
      if (IsOldFCSWithPRIRERAExt)
      {
        // The four-channel packet is sent only if at least one of channels 1–4 was given, so a
        // call that sets only higher channels leaves 1–4 alone.
        if (ch1.HasValue || ch2.HasValue || ch3.HasValue || ch4.HasValue)
        {
          var rc_1234 = new mavlink_rc_channels_override_1234_t
          {
            target_component = compid,
            target_system = sysid,
            chan1_raw = ch1 ?? (ch1in == 0 ? ChannelTrimValue : ch1in),
            chan2_raw = ch2 ?? (ch2in == 0 ? ChannelTrimValue : ch2in),
            chan3_raw = ch3 ?? (ch3in == 0 ? ChannelTrimValue : ch3in),
            chan4_raw = ch4 ?? (ch4in == 0 ? ChannelTrimValue : ch4in)
          };
          await SendPacketAsync(rc_1234);
        }

        if (ch5.HasValue || ch6.HasValue || ch7.HasValue || ch8.HasValue || ch9.HasValue || ch10.HasValue || ch11.HasValue || ch12.HasValue || ch13.HasValue || ch14.HasValue || ch15.HasValue || ch16.HasValue)
        {
          var rc_one = new mavlink_rc_channels_override_one_channel_t
          {
            target_component = compid,
            target_system = sysid
          };
          ushort?[] chs = new ushort?[] { ch5, ch6, ch7, ch8, ch9, ch10, ch11, ch12, ch13, ch14, ch15, ch16 };
          // Each channel that was given goes out in its own packet, and unset channels are
          // skipped.
          for (int i = 0; i < chs.Length; i++)
          {
            var channel = chs[i];
            if (channel.HasValue)
            {
              var ch = channel.Value;
              // Array index i maps to channel number i + 5, so ch9 at index 4 is sent as channel
              // 9.
              rc_one.chan_num = (byte) (i + 5);
              rc_one.chan_raw = ch;
              await SendPacketAsync(rc_one);
            }
          }
        }
      }
      else
      {
        // This path always sends all eight channels in one packet, and any ch9–ch16 arguments are
        // ignored.
        var rc_old = new mavlink_rc_channels_old_override_t
        {
          target_component = compid,
          target_system = sysid,
          chan1_raw = ch1 ?? (ch1in == 0 ? ChannelTrimValue : ch1in),
          chan2_raw = ch2 ?? (ch2in == 0 ? ChannelTrimValue : ch2in),
          chan3_raw = ch3 ?? (ch3in == 0 ? ChannelTrimValue : ch3in),
          chan4_raw = ch4 ?? (ch4in == 0 ? ChannelTrimValue : ch4in),
          chan5_raw = ch5 ?? ch5in,
          chan6_raw = ch6 ?? (ch6in == 0 ? ChannelTrimValue : ch6in),
          chan7_raw = ch7 ?? (ch7in == 0 ? ChannelTrimValue : ch7in),
          chan8_raw = ch8 ?? ch8in
        };
        await SendPacketAsync(rc_old);
      }
    }

    public async Task DoManualYawAltCtrlAsync(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null, ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null, float? yaw = null, float? alt = null)
    {
      if (IsNewFCS)
      {
        // This layout carries only channels 1–3 and yaw, so ch4–ch8 and alt have no effect here.
        var avacontrol = new mavlink_avatar_t
        {
          mode = (byte) 1,
          chan1_raw = ch1 ?? (ch1in == 0 ? ChannelTrimValue : ch1in),
          chan2_raw = ch2 ?? (ch2in == 0 ? ChannelTrimValue : ch2in),
          chan3_raw = ch3 ?? (ch3in == 0 ? ChannelTrimValue : ch3in),
          yaw = (short)(int)(yaw ?? this.yaw),
        };

        await SendPacketAsync(avacontrol);
      }
      else
      {
        // Yaw and alt fall back to the copter's current values when they aren't supplied.
        var control = new mavlink_rc_mobile_control_t
        {
          target_component = compid,
          target_system = sysid,

          chan1_raw = ch1 ?? (ch1in == 0 ? ChannelTrimValue : ch1in),
          chan2_raw = ch2 ?? (ch2in == 0 ? ChannelTrimValue : ch2in),
          chan3_raw = ch3 ?? (ch3in == 0 ? ChannelTrimValue : ch3in),
          chan4_raw = ch4 ?? (ch4in == 0 ? ChannelTrimValue : ch4in),
          chan5_raw = ch5 ?? ch5in,
          chan6_raw = ch6 ?? (ch6in == 0 ? ChannelTrimValue : ch6in),
          chan7_raw = ch7 ?? (ch7in == 0 ? ChannelTrimValue : ch7in),
          chan8_raw = ch8 ?? ch8in,
          Yaw = yaw ?? this.yaw,
          alt = alt ?? this.alt
        };

        await SendPacketAsync(control);
      }

    }

    public async Task<float?> ReadParamAsync(string s)
    {
      // The name is written into a 16-byte buffer, and shorter names stay zero-padded. A name
      // longer than 16 characters makes GetBytes throw.
      var PromptP = new byte[16];
      Encoding.ASCII.GetBytes(s, 0, s.Length, PromptP, 0);
      var paramread = new mavlink_param_request_read_t
      {
        param_id = PromptP,
        param_index = -1,
        target_component = compid,
        target_system = sysid
      };
      // The loop ends only once the key appears in param, and it has no timeout. The request is
      // resent every 500 ms while connected and simply waits while disconnected.
      while (!param.ContainsKey(s))
      {
        if (IsConnected)
          await SendPacketAsync(paramread).ConfigureAwait(false);
        await Task.Delay(500).ConfigureAwait(false);
      }
      return param[s];
    }

    public async Task<string> GetIDAsync()
    {
      // The four consecutive parameter names are requested at the same time rather than one after
      // another.
      var parlist = new[] { "STAT_FLASH_UUID", "STAT_FLASH_UUID+1", "STAT_FLASH_UUID+2", "STAT_FLASH_UUID+3" }.Select(ReadParamAsync);
      await Task.WhenAll(parlist).ConfigureAwait(false);
      if (parlist.Any(t => !t.Result.HasValue))
      {
        return null;
      }
      var b = new byte[16];
      int j = 0;
      foreach (var item in parlist)
      {
        // Each float gives four bytes in platform byte order, and item k lands at offset 4k (0, 4,
        // 8, 12), which fills all 16 bytes of the GUID.
        Array.Copy(BitConverter.GetBytes(item.Result.Value), 0, b, j * 4, 4);
        j++;
      }

      return new Guid(b).ToString();
    }
  }
}
