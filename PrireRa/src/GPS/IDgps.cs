/*
 * Contract for a differential GPS source that opens a port, reports correction readiness, yields
 * RTCM messages and sends raw bytes.
 */
namespace Prirera.GPS
{
    public interface IDGPS
    {
        bool IsCorrectionReady
        {
            get;
        }

        bool HasRTCMMessages
        {
            get;
        }

        bool Open(string port);

        void Close();

        byte[] GetRTCMMessages();

        void SendMessage(byte[] message);
    }
}
