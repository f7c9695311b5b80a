/*
 * Event data carrying the exception a connection reports through its ExceptionThrown event.
 */
namespace PrireRa.Communication
{
    using System;

    public class ExceptionThrownEventArgs : EventArgs
    {
        public ExceptionThrownEventArgs(Exception ex)
        {
            Exception = ex;
        }

        public Exception Exception { get; set; }
    }
}
