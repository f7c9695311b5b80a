/*
 * Result codes of a firmware update; None is the default value.
 */
namespace PrireRa.UserToolkit.Lib
{
    /// <summary>The outcome of CopterUpdater.UpdateFirmwareAsync.</summary>
    public enum FirmwareUpdateResult
    {
        None,
        Failed,
        AlreadyUpToDate,
        Succeeded
    }
}
