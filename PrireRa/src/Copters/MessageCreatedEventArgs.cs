/*
 * Event data carrying one text message, which stays settable after construction.
 */
namespace PrireRa.Copters
{
    using System;

    public class MessageCreatedEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
