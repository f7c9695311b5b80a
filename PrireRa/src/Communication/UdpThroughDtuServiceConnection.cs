/*
 * Connects to a DTU relay service over UDP, binds to one copter by its ID through a text
 * handshake, and then serves that link as a byte stream. OpenAsync sends the handshake head
 * followed by CopterIDToBind, waits for a single reply, and parses the reply into a
 * DTUHandShakeResult. Incoming datagrams enter a concurrent queue only through the internal
 * EnqueueDatagram, and ReadAsync drains that queue byte by byte across datagram boundaries,
 * polling every 5 ms. Each WriteAsync call sends one datagram. Send failures close the connection
 * and raise ExceptionThrown, and IsOpen gates reads, writes and enqueuing.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Communication
{
    public class UdpThroughDtuServiceConnection : ExceptionThrownEventSource, IConnection
    {
        /// <summary>
        /// Datagram握手请求成功与否的结果
        /// </summary>
        protected enum DTUHandShakeResult
        {
            /// <summary>
            /// These values are cast from the integer after '|' in the service reply, so 0 is
            /// Unknown, 1 Successful, 2 NotExisted and 3 Occupied.
            /// </summary>
            Unknown,
            Successful,
            NotExisted,
            Occupied//被占用
        }
        /// <summary>
        /// 包头 用以标识Datagram是握手请求报文
        /// </summary>
        protected string FLAG_DTU_HANDSHAKE_HEAD = "EHANGDTU-HANDSHAKE-";
        private UdpClient _client;
        /// <summary>
        /// Filled by EnqueueDatagram and drained by ReadAsync.
        /// </summary>
        private ConcurrentQueue<byte[]> _inputQueue = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// The datagram being read and the index of its next byte persist between ReadAsync calls,
        /// so one datagram can be split across several reads.
        /// </summary>
        private byte[] _currentByteArray;
        private int _currentIndex;
        public UdpThroughDtuServiceConnection(string ip, int port)
        {
            DtuServiceIP = ip;
            DtuServicePort = port;
            // The client starts unconnected, and OpenAsync sets its remote endpoint.
            _client = new UdpClient();
        }
        /// <summary>
        /// 打开连接
        /// </summary>
        public virtual async Task OpenAsync()
        {
            // With no copter ID, OpenAsync does nothing and IsOpen stays false.
            if (!string.IsNullOrEmpty(CopterIDToBind))
            {
                // Close disposes the client, so a reopen after Close starts with a new one.
                if (_client.Client == null)
                {
                    _client = new UdpClient();
                }
                // Connecting fixes the default remote, which the endpoint-less SendAsync and
                // ReceiveAsync calls rely on.
                _client.Connect(IPAddress.Parse(DtuServiceIP), DtuServicePort);
                byte[] dataToSend = ConstructHandShakeDatagramToDTUService();
                int bytes = await _client.SendAsync(dataToSend, dataToSend.Length);
                // Waits with no timeout, and whatever datagram arrives first is treated as the
                // handshake answer.
                var dtuResponseData = await _client.ReceiveAsync();
                var result= AnalyzeHandShakeDatagramFromDTUService(dtuResponseData.Buffer);
                // Unknown throws nothing and leaves IsOpen false.
                if (result == DTUHandShakeResult.Successful)
                {
                    IsOpen = true;
                }
                else if (result == DTUHandShakeResult.Occupied)
                {
                    throw new Exception(ExceptionMessage.EM1004);
                }
                else if (result == DTUHandShakeResult.NotExisted)
                {
                    throw new Exception(ExceptionMessage.EM1005);
                }
            }
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public virtual void Close()
        {
            IsOpen = false;
            _client.Close();
        }
        private async Task SendAsync(byte[] datagram, int bytes)
        {
            try
            {
                // Each call goes out as exactly one UDP datagram.
                await _client.SendAsync(datagram, bytes).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Close();
                this.RaiseExceptionThrown(ex);
            }
        }
        /// <summary>
        /// 手机欲像DTU服务的指定Copter通信，但并不指定Copter IP和端口，而是指定连接在DTU上的CopterID
        /// </summary>
        public string CopterIDToBind { get; set; }
        public bool IsOpen { get; private set; }
        public string DtuServiceIP { get; set; }
        public int DtuServicePort { get; set; }
        public string SuggestedId { get { return string.Format("{0}&{1}", DtuServiceIP, DtuServicePort); } }
        public string SuggestedName { get { return string.Format("Prirera Upd/Dtu, Service Dest: {0}:{1}", DtuServiceIP, DtuServicePort); } }
        /// <summary>
        /// 接收到Mavlink Datagram事件的发布者
        /// </summary>
        public event EventHandler<MavlinkDataEventArgs> ReceivedMavlinkData;
        /// <summary>
        /// When true, each enqueued datagram also raises ReceivedMavlinkData and still stays queued
        /// for ReadAsync.
        /// </summary>
        public bool IsRaisedReceivedDataEvent { get; set; }
        /// <summary>
        /// Blocks until exactly size bytes are copied, then returns size. It returns 0 if the
        /// connection closes mid-read, leaving any bytes already copied in buffer.
        /// </summary>
        public virtual async Task<int> ReadAsync(byte[] buffer, int offset, int size, CancellationToken token)
        {
            if (IsOpen==false)
            {
                return 0;
            }
            try
            {
                int end = offset + size;
                int i = offset;
                while (i < end)
                {
                    // Loads the next datagram when none is current or the current one is used up,
                    // and an empty datagram is skipped because index 0 is not below length 0. For
                    // example, with a 3-byte and a 5-byte datagram queued and size 4, the read
                    // takes 3 bytes from the first, 1 from the second, and keeps _currentIndex at
                    // 1.
                    while (_currentByteArray == null || _currentIndex >= _currentByteArray.Length)
                    {
                        // IsOpen is checked on every poll, so Close ends the wait.
                        while (_inputQueue.Count == 0)
                        {
                            if (IsOpen==false)
                            {
                                return 0;
                            }
                            await Task.Delay(5).ConfigureAwait(false);
                        }
                        while (!_inputQueue.TryDequeue(out _currentByteArray))
                        {
                            if (IsOpen==false)
                            {
                                return 0;
                            }
                            await Task.Delay(5).ConfigureAwait(false);
                        }
                        _currentIndex = 0;
                    }
                    buffer[i ++]= _currentByteArray[_currentIndex++];
                }
                return size;
            }
            catch (Exception ex)
            {
                this.RaiseExceptionThrown(ex);
            }
            return 0;
        }
        public virtual async Task WriteAsync(byte[] buffer, int offset, int count)
        {
            if (IsOpen == false)
            {
                return;
            }
            try
            {
                // With offset 0, the first count bytes are sent in place. Any other offset copies
                // the slice into a new array, because SendAsync always sends from index 0.
                if (offset==0)//顺序的数据报文
                {
                    await SendAsync(buffer, count);
                }
                else//有间断的数据报文
                {
                    byte[] mavlinkfragment = new byte[count];
                    for (int i = 0, j = offset; i < count; i++,j++)
                    {
                        mavlinkfragment[i] = buffer[j];
                    }
                    await SendAsync(mavlinkfragment, count);
                }
            }
            catch (Exception ex)
            {
                Close();
                this.RaiseExceptionThrown(ex);
            };
            return;
        }
        internal void EnqueueDatagram(byte[] datagram)
        {
            // Datagrams that are null or arrive while closed, including before a successful
            // handshake, are dropped.
            if (datagram!=null&&IsOpen)
            {
                _inputQueue.Enqueue(datagram);
                if (IsRaisedReceivedDataEvent)
                {
                    this.ReceivedMavlinkData?.Invoke(this, new MavlinkDataEventArgs(datagram));
                }
            }
        }
        /// <summary>
        /// 为监听DTU号构造握手请求报文
        /// 依次包含：包头 被监听的的CopterID
        /// </summary>
        protected virtual byte[] ConstructHandShakeDatagramToDTUService()
        {
            // A null ID sends only the head.
            var str = string.Format("{0}{1}", FLAG_DTU_HANDSHAKE_HEAD, CopterIDToBind ?? string.Empty);
            return Encoding.ASCII.GetBytes(str);
        }
        /// <summary>
        /// 从DTU服务反馈回的握手应答报文，解析是否绑定成功
        /// </summary>
        protected virtual DTUHandShakeResult AnalyzeHandShakeDatagramFromDTUService(byte[] buffer)
        {
            string str = Encoding.ASCII.GetString(buffer);
            if (str.StartsWith(FLAG_DTU_HANDSHAKE_HEAD))
            {
                // The expected reply is head, copter ID, '|', code. For example, a reply of head
                // plus "42|1" splits into "42" and "1", which gives Successful.
                var strs= str.Substring(FLAG_DTU_HANDSHAKE_HEAD.Length).Split('|');
                string copterId = strs[0];
                int handShakeResut;
                // A failed parse leaves 0, which maps to Unknown.
                int.TryParse(strs[1], out handShakeResut);
                return (DTUHandShakeResult)handShakeResut;
            }
            return DTUHandShakeResult.Unknown;
        }
    }

}
