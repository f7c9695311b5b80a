/*
 * Enables a combination of controller kinds in one call and answers whether a single kind is
 * enabled.
 */
namespace PrireRa.CopterControllers
{
    public interface ICopterControllerManager
    {
        void EnableCopterControllers(CopterControllerTypes controllerTypes);
        bool IsControllerEnabled(CopterControllerTypes controllerType);

        bool IsControllingRollPitchUsingAvatar { get; }
    }
}
