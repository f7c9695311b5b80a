/*
 * Checks that UpdateAvatarSource sets the copter's DesiredState from the avatar mode: Free gives
 * Flying, Landing gives Landing, and AttitudeDeflection gives Preparing. The avatar source is
 * fixed, with channels at 1500 and yaw at 0.
 */
using PrireRa.Communication;
using PrireRa.Copters;
using Xunit;

namespace PrireRa.Tests
{
    /// <summary>Rules of the abstract base, through EHCopter, the copter the program creates.</summary>
    public class CopterImplSharedPartTests
    {
        private sealed class AvatarSource : IAvatarSource
        {
            public AvatarMode AvatarMode { get; set; }
            public ushort Channel1 => 1500;
            public ushort Channel2 => 1500;
            public ushort Channel3 => 1500;
            public short Yaw => 0;
        }

        [Theory]
        [InlineData(AvatarMode.Free, CopterState.Flying)]
        [InlineData(AvatarMode.Landing, CopterState.Landing)]
        [InlineData(AvatarMode.AttitudeDeflection, CopterState.Preparing)]
        public void UpdateAvatarSource_SetsTheDesiredStateOfTheAvatarMode(AvatarMode mode, CopterState expected)
        {
            // The connection is never opened. Its ports are there only for the constructor, since
            // the test reads nothing but DesiredState.
            var copter = new EHCopter(new UdpConnection("127.0.0.1", 1, 2), true, true);

            copter.UpdateAvatarSource(new AvatarSource { AvatarMode = mode });

            Assert.Equal(expected, copter.DesiredState);
        }
    }
}
