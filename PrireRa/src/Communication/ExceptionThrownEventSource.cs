namespace PrireRa.Communication
{
    using System;

    /// <summary>
    /// Base of the connections and servers: they report the exceptions of their background work
    /// through ExceptionThrown instead of throwing them.
    /// </summary>
    public abstract class ExceptionThrownEventSource
    {
        public event EventHandler<ExceptionThrownEventArgs> ExceptionThrown;

        protected void RaiseExceptionThrown(Exception ex)
        {
            this.ExceptionThrown?.Invoke(this, new ExceptionThrownEventArgs(ex));
        }
    }
}
