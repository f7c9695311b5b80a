/*
 * Matches byte-identified replies to pending requests. A context is stored under its IDRequest,
 * and a reply with that same byte that the context's IsDone accepts removes it. The reply data is
 * then stored and Signal is set, so a waiting thread can read it.
 */
using System.Collections.Concurrent;
using System.Threading;


namespace PrireRa.Copters
{
    class RequestNReplyManager
    {
        private readonly ConcurrentDictionary<byte, RequestNReplyContext> _mapContexts;


        public RequestNReplyManager()
        {
            _mapContexts = new ConcurrentDictionary<byte ,RequestNReplyContext>();
        }


        /// <summary>
        /// Returns false when a context with the same IDRequest is already pending, so at most one
        /// request per byte value is outstanding.
        /// </summary>
        public virtual bool TrySetRequest(RequestNReplyContext context)
        {
            return _mapContexts.TryAdd(context.IDRequest, context);
        }


        public virtual bool TrySetReply(byte IDReply, byte[] dataReply, bool timeoutToRemove = false)
        {
            // The timeout path drops the pending context without signaling it and reports false.
            if (timeoutToRemove)
            {
                RequestNReplyContext context;

                _mapContexts.TryRemove(IDReply, out context);

                return false;
            }

            {
                RequestNReplyContext context;

                // TryRemove must succeed after IsDone, so when two replies race, only the thread
                // that removes the context stores data and signals. DataReply is assigned before
                // Set so the woken waiter reads it.
                if (_mapContexts.TryGetValue(IDReply, out context)
                    && context.IsDone(IDReply, dataReply)
                    && _mapContexts.TryRemove(IDReply, out context)
                    && context != null)
                {
                    context.DataReply = dataReply;

                    context.Signal.Set();

                    return true;
                }

                return false;
            }
        }
    }


    public class RequestNReplyContext
    {
        public byte IDRequest { get; set; } = 0;

        public object RequestDataContext { get; set; } = null;


        public byte IDReply { get; set; } = 0;

        public object ReplyDataContext { get; set; } = null;

        public byte[] DataReply { get; set; } = null;


        public int TimeoutMillSeconds { get; set; } = 3000;


        /// <summary>
        /// By default a reply matches by its ID alone; overrides can also inspect the data.
        /// </summary>
        public virtual bool IsDone(byte idReply, byte[] dataReply)
        {
            return (idReply == IDReply);
        }


        internal ManualResetEventSlim Signal { get; } = new ManualResetEventSlim();
    }
}
