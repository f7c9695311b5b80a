/*
 * Carries one firmware-update progress report, a percentage and a status text, which
 * FirmwareUpdateViewModel copies into its bound properties.
 */
namespace PrireRa.UserToolkit.Messaging
{
    public class FirmwareUpdateProgressChangedMessage
    {
        public FirmwareUpdateProgressChangedMessage(int percent, string status)
        {
            Percent = percent;
            Status = status;
        }

        public int Percent { get; set; }

        public string Status { get; set; }
    }
}
