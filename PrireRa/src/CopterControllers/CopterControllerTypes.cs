/*
 * Controller kinds as bit flags, so several can be enabled together.
 */
namespace PrireRa.CopterControllers
{
    using System;

    /// <summary>
    /// The values are distinct powers of two, so they combine with bitwise OR.
    /// </summary>
    [Flags]
    public enum CopterControllerTypes : byte
    {
        AvatarController = 1,
        FlyToController = 8,
        KeyboardController = 4,
        MicroController = 2
    }
}
