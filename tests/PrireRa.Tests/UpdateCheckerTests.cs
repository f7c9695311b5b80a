using PrireRa.Logging;
using PrireRa.Tests.Helpers;
using PrireRa.Windows;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PrireRa.Tests
{
    public class UpdateCheckerTests
    {
        private class RecordingLogger : ILogger
        {
            /// <summary>
            /// A blocking collection lets a test wait, with a timeout, for the first logged
            /// exception.
            /// </summary>
            public BlockingCollection<Exception> Exceptions { get; } = new BlockingCollection<Exception>();
            public void Log(Exception ex, Priority priority = Priority.High) => Exceptions.Add(ex);
            public void Log(string message, Category category = Category.Info, Priority priority = Priority.None) { }
        }

        [Fact]
        public async Task CheckAsync_HandsTheServersVersionToTheCallback()
        {
            using (var server = new HttpStandIn())
            {
                server.Reply("/version", "1.4.6.0_2014-09-09T18:33:47");
                var got = new TaskCompletionSource<Version>();

                new UpdateChecker(server.BaseUrl + "version", new RecordingLogger()).CheckAsync(v => got.TrySetResult(v));

                Assert.Same(got.Task, await Task.WhenAny(got.Task, Task.Delay(10000)));
                // Only the part before the underscore is parsed, giving 1.4.6.0.
                Assert.Equal(new Version(1, 4, 6, 0), await got.Task);
            }
        }

        [Fact]
        public async Task CheckAsync_ReplyOver128Characters_ReachesNoCallback()
        {
            using (var server = new HttpStandIn())
            {
                // 8 + 130 = 138 characters, past the 128 limit.
                server.Reply("/version", "1.4.6.0_" + new string('x', 130));
                var logger = new RecordingLogger();
                var checker = new UpdateChecker(server.BaseUrl + "version", logger);
                var called = false;

                checker.CheckAsync(v => called = true);

                Assert.True(await server.Served.WaitAsync(10000));
                // The request has been served; the extra half second gives the checker time to
                // handle the reply before the callback, LatestVersion and log are checked.
                await Task.Delay(500);
                Assert.False(called);
                Assert.Null(checker.LatestVersion);
                Assert.Empty(logger.Exceptions);
            }
        }

        [Fact]
        public void CheckAsync_FailedDownload_IsLogged()
        {
            using (var server = new HttpStandIn())
            {
                var logger = new RecordingLogger();
                var called = false;

                new UpdateChecker(server.BaseUrl + "missing", logger).CheckAsync(v => called = true);

                Assert.True(logger.Exceptions.TryTake(out var ex, 10000));
                Assert.NotNull(ex);
                Assert.False(called);
            }
        }
    }
}
