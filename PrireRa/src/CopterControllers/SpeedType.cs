/*
 * Two speed settings; SpeedSlow is 0, so it is the enum's default value.
 */
namespace PrireRa.CopterControllers
{
    public enum SpeedType
    {
        SpeedFast = 1,
        SpeedSlow = 0
    }
}
