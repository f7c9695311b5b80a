namespace PrireRa.FileTransfer
{
    /// <summary>
    /// The kind of file sent to the flight controller, as the number TELL_COPTER carries.
    /// </summary>
    public enum FileType
    {
    }
}
