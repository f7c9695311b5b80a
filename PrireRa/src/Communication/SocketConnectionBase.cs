/*
 * Provides a base for socket-backed connections: subclasses supply opening, closing, reading,
 * writing and the remote host and port fields that UpdateIPAddress sets. The base keeps an open
 * flag only subclasses may change, plus a caller-settable received-data flag, and passes incoming
 * MAVLink data to subscribers through RaiseReceivedMavlinkData.
 */
namespace PrireRa.Communication
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public abstract class SocketConnectionBase : ExceptionThrownEventSource, IConnection
    {
        private bool _IsRaisedReceivedDataEvent;
        private bool _IsOpen;
        protected string _remoteHostName;
        protected int _remotePort;

        public event EventHandler<MavlinkDataEventArgs> ReceivedMavlinkData;

        /// <summary>
        /// The base version only stores the new endpoint and opens or closes nothing.
        /// </summary>
        public virtual void UpdateIPAddress(string ip, int port)
        {
            this._remoteHostName = ip;
            this._remotePort = port;
        }

        public abstract string SuggestedId { get; }
        public abstract string SuggestedName { get; }

        public abstract void Close();
        public abstract Task OpenAsync();
        public abstract Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token);

        /// <summary>
        /// Passes CancellationToken.None, so a read started through this overload cannot be
        /// cancelled.
        /// </summary>
        public Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            return ReadAsync(buffer, offset, count, CancellationToken.None);
        }

        public abstract Task WriteAsync(byte[] buffer, int offset, int count);

        public virtual bool IsRaisedReceivedDataEvent
        {
            get => this._IsRaisedReceivedDataEvent;
            set => this._IsRaisedReceivedDataEvent = value;
        }

        public virtual bool IsOpen
        {
            get => this._IsOpen;
            protected set => this._IsOpen = value;
        }

        protected void RaiseReceivedMavlinkData(MavlinkDataEventArgs e)
        {
            // With no subscribers the null-conditional call does nothing.
            this.ReceivedMavlinkData?.Invoke(this, e);
        }
    }
}
