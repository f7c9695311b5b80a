/*
 * Event data for the end of pairing: whether it succeeded and the receive and transmit
 * identifiers, all settable afterwards.
 */
namespace PrireRa.Copters
{
    using System;

    public class PairingCompletedEventArgs : EventArgs
    {
        public PairingCompletedEventArgs(bool isSuccessful, int rxId, int txId)
        {
            IsSuccessful = isSuccessful;
            RxID = rxId;
            TxID = txId;
        }

        public bool IsSuccessful { get; set; }

        public int RxID { get; set; }

        public int TxID { get; set; }
    }
}
