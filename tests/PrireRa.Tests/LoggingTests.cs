/*
 * Writes one warning through LocalFileLogger and reads the day's log file back. It then checks
 * that the entry is framed by a header carrying its category and priority and by an end marker
 * after it.
 */
using PrireRa.Logging;
using System;
using System.IO;
using Xunit;

namespace PrireRa.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LocalFileLogger_WritesEntryWithCategoryAndPriorityToTodaysFile()
        {
            // The day's file keeps earlier entries, so a fresh Guid makes this message unique in
            // it.
            var message = "entry " + Guid.NewGuid();

            new LocalFileLogger().Log(message, Category.Warn, Priority.Low);

            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PrireRa", AppDomain.CurrentDomain.FriendlyName, "Logs", DateTime.Today.ToString("yyyyMMdd") + ".log");
            var text = File.ReadAllText(file);
            var at = text.IndexOf(message, StringComparison.Ordinal);
            Assert.True(at > 0);
            var header = text.LastIndexOf("--Warn-Low-", at, StringComparison.Ordinal);
            Assert.True(header >= 0 && text.IndexOf("--<END>--", header, StringComparison.Ordinal) > at);
        }
    }
}
