/*
 * Exercises MissionWriter and MissionReader without a link: their send delegates record each
 * mission count and item in queues. The tests play the device by calling the writer's request and
 * ack handlers, then check how the write task ends. Cases are accepted and rejected acks, silence
 * until the timeout, a request past the list's end, and a zero timeout.
 */
using PrireRa.Copters;
using PrireRa.Tests.Helpers;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Xunit;
using static PrireRa.Protocols.MAVLink;

namespace PrireRa.Tests
{
    /// <summary>The writer's and the reader's own rules, with the link replaced by their send delegates.</summary>
    public class MissionWriterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these queues and missions start fresh
        /// every time.
        /// </summary>
        private readonly ConcurrentQueue<ushort> _counts = new ConcurrentQueue<ushort>();
        private readonly ConcurrentQueue<IMission> _items = new ConcurrentQueue<IMission>();
        private readonly IMission[] _missions = { Mission.CreateInitializeMission(), Mission.CreateTakeOffMission() };

        private MissionWriter CreateWriter()
        {
            return new MissionWriter(
                count => { _counts.Enqueue(count); return Task.CompletedTask; },
                item => { _items.Enqueue(item); return Task.CompletedTask; });
        }

        private async Task<bool> LastItemIsAsync(IMission expected)
        {
            // Compares by reference, so it passes only when the writer sent the very object that
            // was asked for.
            return await DeviceLink.WaitUntilAsync(() => _items.ToArray().Length > 0 && _items.ToArray()[_items.Count - 1] == expected, 3000);
        }

        [Fact]
        public async Task EachRequestedSequenceGetsThatItem_AndTheAckEndsTheWrite()
        {
            var writer = CreateWriter();
            var task = writer.WriteMissionsAsync(_missions, 10000);
            // The writer first sends the list's count, 2 here, before any request is answered.
            Assert.True(await DeviceLink.WaitUntilAsync(() => _counts.TryPeek(out var count) && count == 2, 3000));

            // Asking for 1 before 0 checks that items follow the requested sequence, not the order
            // of the list.
            writer.OnMissionItemRequested(1);
            Assert.True(await LastItemIsAsync(_missions[1]));
            writer.OnMissionItemRequested(0);
            Assert.True(await LastItemIsAsync(_missions[0]));
            writer.OnAckReceived(MAV_MISSION_RESULT.MAV_MISSION_ACCEPTED);

            Assert.Equal(MissionReadWriteResultType.Succeeded, (await task).Type);
            // The writer stamps each item with its index in the list.
            Assert.Equal((ushort)1, _missions[1].Sequence);
        }

        [Theory]
        [InlineData(MAV_MISSION_RESULT.MAV_MISSION_INVALID_SEQUENCE)]
        [InlineData(MAV_MISSION_RESULT.MAV_MISSION_ERROR)]
        public async Task RejectedAck_Fails(MAV_MISSION_RESULT ack)
        {
            var writer = CreateWriter();
            var task = writer.WriteMissionsAsync(_missions, 10000);
            writer.OnMissionItemRequested(0);
            Assert.True(await LastItemIsAsync(_missions[0]));

            writer.OnAckReceived(ack);

            Assert.Equal(MissionReadWriteResultType.Failed, (await task).Type);
        }

        [Fact]
        public async Task NoRequestWithinTheTimeout_TimesOut()
        {
            var writer = CreateWriter();

            // No request or ack ever arrives, so the write can only end by its 300 ms limit.
            var result = await writer.WriteMissionsAsync(_missions, 300);

            Assert.Equal(MissionReadWriteResultType.Timeout, result.Type);
            // More than one count in the queue shows the count is sent again while no request
            // comes.
            Assert.True(_counts.Count > 1);
        }

        [Fact]
        public async Task RequestBeyondTheList_EndsTheWriteAsATimeout()
        {
            var writer = CreateWriter();
            var task = writer.WriteMissionsAsync(_missions, 10000);

            // Sequence 5 is past the two items; the write must end promptly as a Timeout rather
            // than wait out its 10 s.
            writer.OnMissionItemRequested(5);

            Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
            Assert.Equal(MissionReadWriteResultType.Timeout, (await task).Type);
        }

        /// <summary>With no time allowed, the send loop times out at once, before the call has returned.</summary>
        [Fact]
        public async Task ZeroTimeout_EveryWriteAndEveryReadEnds()
        {
            var writer = CreateWriter();
            var reader = new MissionReader(() => Task.CompletedTask, seq => Task.CompletedTask, () => Task.CompletedTask);
            // Many repeats give a race between the at-once timeout and the call's return room to
            // show up as a hang, which each 2 s guard catches.
            for (var i = 0; i < 2000; i++)
            {
                var written = writer.WriteMissionsAsync(_missions, 0);
                var read = reader.ReadMissionsAsync(0);
                Assert.Same(written, await Task.WhenAny(written, Task.Delay(2000)));
                Assert.Same(read, await Task.WhenAny(read, Task.Delay(2000)));
                Assert.Equal(MissionReadWriteResultType.Timeout, (await written).Type);
            }
        }
    }
}
