/*
 * A controller that can be switched on or off and reports its kind.
 */
namespace PrireRa.CopterControllers
{
    public interface ICopterController
    {
        bool IsEnabled { get; set; }

        CopterControllerTypes Type { get; }
    }
}
