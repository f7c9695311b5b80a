/*
 * Event data that hands subscribers a newly established connection together with the remote
 * address it was made to or from.
 */
namespace PrireRa.Communication
{
    using System;

    public class ConnectionEstablishedEventArgs : EventArgs
    {
        public ConnectionEstablishedEventArgs(IConnection connection, string remoteAddress)
        {
            Connection = connection;
            RemoteAddress = remoteAddress;
        }

        public IConnection Connection { get; private set; }

        public string RemoteAddress { get; private set; }
    }
}
