/*
 * Orientation angles, with a whole-number heading alongside the float yaw.
 */
namespace PrireRa.Copters
{
    public interface IAttitude
    {
        short Heading { get; }

        float Pitch { get; }

        float Roll { get; }

        float Yaw { get; }
    }
}
