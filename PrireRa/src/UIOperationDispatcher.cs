using System.Threading;

namespace PrireRa
{
    /// <summary>
    /// Base of classes whose events are raised on the UI thread: it keeps the synchronization
    /// context of the thread that created the instance.
    /// </summary>
    public abstract class UIOperationDispatcher
    {
        protected UIOperationDispatcher()
        {
            UISyncContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// The UI thread's context; null when the instance was created outside one, and then
        /// events are raised on the calling thread.
        /// </summary>
        public SynchronizationContext UISyncContext { get; set; }

        /// <summary>
        /// True when the calling thread is not the UI thread.
        /// </summary>
        public bool InvokeRequired
        {
            get { return UISyncContext != null && SynchronizationContext.Current != UISyncContext; }
        }

        /// <summary>
        /// The text shown to the user for a message; messages have no translations, so it is the
        /// text itself.
        /// </summary>
        protected string T(string text)
        {
            return text;
        }
    }
}
