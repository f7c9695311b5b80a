using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Tests.Helpers
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the tests: each path answers with the status and body
    /// it was given, and unknown paths answer 404. As a proxy (asProxy), it answers requests for
    /// any host, so an HttpClient whose proxy points here reaches it. A held path (Hold) is answered
    /// only once its release task has ended.
    /// </summary>
    public sealed class HttpStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Tuple<int, byte[]>> _replies = new ConcurrentDictionary<string, Tuple<int, byte[]>>();
        private readonly ConcurrentDictionary<string, Tuple<TaskCompletionSource<bool>, Task>> _holds = new ConcurrentDictionary<string, Tuple<TaskCompletionSource<bool>, Task>>();

        public HttpStandIn(bool asProxy = false)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(asProxy ? $"http://*:{Port}/" : BaseUrl);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public int Port { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        /// <summary>Signalled after each request has been answered.</summary>
        public SemaphoreSlim Served { get; } = new SemaphoreSlim(0);

        public void Reply(string path, int status, byte[] body) => _replies[path] = Tuple.Create(status, body);

        public void Reply(string path, string body) => Reply(path, 200, System.Text.Encoding.UTF8.GetBytes(body));

        /// <summary>Holds the path's reply until release ends; the returned task ends when a request for it arrives.</summary>
        public Task Hold(string path, Task release)
        {
            var arrived = new TaskCompletionSource<bool>();
            _holds[path] = Tuple.Create(arrived, release);
            return arrived.Task;
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                if (_holds.TryGetValue(context.Request.Url.AbsolutePath, out var hold))
                {
                    hold.Item1.TrySetResult(true);
                    await hold.Item2.ConfigureAwait(false);
                }
                var reply = _replies.TryGetValue(context.Request.Url.AbsolutePath, out var r) ? r : Tuple.Create(404, new byte[0]);
                context.Response.StatusCode = reply.Item1;
                context.Response.ContentLength64 = reply.Item2.Length;
                context.Response.OutputStream.Write(reply.Item2, 0, reply.Item2.Length);
                context.Response.Close();
                Served.Release();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
