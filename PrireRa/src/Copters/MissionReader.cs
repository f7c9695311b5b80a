/*
 * Drives the download of a mission list through a Stateless state machine: it requests the item
 * count, then each item by index, then sends an acknowledgement. Requests are retried every 100 ms
 * until an overall deadline. ReadMissionsAsync starts a read and returns an unstarted task, and
 * incoming messages are fed in through OnMissionCountReceived and OnMissionItemReceived as
 * triggers. Each working state's entry action launches a background loop that calls one of the
 * constructor's delegates. Entering Off records the result and runs the caller's task, which
 * completes it.
 */
using Stateless;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrireRa.Copters
{
    internal class MissionReader
    {
        /// <summary>
        /// Incremented on every new read. Each loop captures it at start and exits once it differs,
        /// so loops of a cancelled read stop even if the state matches again.
        /// </summary>
        private int _actionId;
        /// <summary>
        /// Created unstarted by ReadMissionsAsync and run synchronously on entry to Off. Its body
        /// returns _result as it stands at that moment.
        /// </summary>
        private Task<MissionReadWriteResult> _currentTask;
        private int _millisecondsTimeout;
        private IMission[] _missions;
        /// <summary>
        /// Index of the next item to request. It advances only when the item with exactly that
        /// index arrives.
        /// </summary>
        private ushort _readingMissionSeq;
        private readonly StateMachine<MissionReadingState, MissionReadingTrigger>.TriggerWithParameters<ushort> _receivedMissionCountTrigger;
        private readonly StateMachine<MissionReadingState, MissionReadingTrigger>.TriggerWithParameters<IMission> _receivedMissionItemTrigger;
        private MissionReadWriteResult _result;
        private bool _shouldCalcTimeout;
        private readonly StateMachine<MissionReadingState, MissionReadingTrigger> _stateMachine;
        private Stopwatch _stopwatch;
        private readonly Func<ushort, Task> _requestMissionItemAsync;
        private readonly Func<Task> _requestMissionListAsync;
        private readonly Func<Task> _sendAckAsync;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MissionReader(Func<Task> requestMissionListAsync, Func<ushort, Task> requestMissionItemAsync, Func<Task> sendAckAsync)
        {
            this._stateMachine = new StateMachine<MissionReadingState, MissionReadingTrigger>(MissionReadingState.Off);
            this._requestMissionListAsync = requestMissionListAsync;
            this._requestMissionItemAsync = requestMissionItemAsync;
            this._sendAckAsync = sendAckAsync;
            this._receivedMissionCountTrigger = this._stateMachine.SetTriggerParameters<ushort>(MissionReadingTrigger.ReceivedMissionCount);
            this._receivedMissionItemTrigger = this._stateMachine.SetTriggerParameters<IMission>(MissionReadingTrigger.ReceivedMissionItem);
            // Triggers not permitted in the current state are ignored instead of throwing, for
            // example an item that arrives after the read has ended, or Cancel while already Off.
            this._stateMachine.OnUnhandledTrigger((state, trigger) => { });
            // The trigger-specific entry actions are registered before the general one, so _result
            // is replaced first. The general action then appends elapsed time to its Info and
            // stores the array, which is still null if the read ended before a count arrived.
            this._stateMachine.Configure(MissionReadingState.Off).OnEntryFrom(MissionReadingTrigger.Complete, () => this._result = MissionReadWriteResult.CreateSucceededResult()).OnEntryFrom(MissionReadingTrigger.Cancel, () => this._result = MissionReadWriteResult.CreateCanceledResult()).OnEntryFrom(MissionReadingTrigger.Timeout, () => this._result = MissionReadWriteResult.CreateTimeoutResult()).OnEntry(() => {
                this._result.Info = this._result.Info + $"Start:{this._stopwatch.Elapsed}";
                this._result.Missions = this._missions;
                // Completes the task returned by ReadMissionsAsync with the result just filled in.
                this._currentTask?.RunSynchronously();
                this._stopwatch.Stop();
            }).Permit(MissionReadingTrigger.Start, MissionReadingState.ReadingMissionCount);
            this._stateMachine.Configure(MissionReadingState.ReadingMissionCount).OnEntry(this.StartReadingMissionCount).Permit(MissionReadingTrigger.ReceivedMissionCount, MissionReadingState.ReadingMissionItem).Permit(MissionReadingTrigger.Cancel, MissionReadingState.Off).Permit(MissionReadingTrigger.Timeout, MissionReadingState.Off).Permit(MissionReadingTrigger.Complete, MissionReadingState.Off);
            this._stateMachine.Configure(MissionReadingState.ReadingMissionItem).OnEntryFrom<ushort>(this._receivedMissionCountTrigger, delegate (ushort count) {
                if (this._shouldCalcTimeout)
                {
                    // Replaces the 2000 ms default with one second per item, measured on the
                    // stopwatch started with the read. For example, 5 items give 5000 ms in total,
                    // including the time already spent waiting for the count.
                    this._millisecondsTimeout = count * 1000;
                }
                this._missions = new IMission[count];
                this._readingMissionSeq = 0;
                if (count == 0)
                {
                    // An empty list completes at once with an empty array. C# locks are reentrant,
                    // so Complete can take the lock that the firing caller already holds.
                    this.Complete();
                }
                else
                {
                    this.StartReadingMissionItems();
                }
            }).OnEntryFrom<IMission>(this._receivedMissionItemTrigger, delegate (IMission mission) {
                // Null items, items arriving before the array exists and sequence numbers past its
                // end are dropped without storing.
                if (mission == null || this._missions == null || mission.Sequence >= this._missions.Length)
                {
                    return;
                }
                this._missions[mission.Sequence] = mission;
                // The item at the last index moves the machine on to acknowledging whatever the
                // earlier slots hold. With 3 items, sequence 2 fires GotAllMissions.
                if (mission.Sequence == (this._missions.Length - 1))
                {
                    this._stateMachine.Fire(MissionReadingTrigger.GotAllMissions);
                }
                else if (mission.Sequence == this._readingMissionSeq)
                {
                    // Out-of-order items are stored but do not move the request index. With index
                    // 1 pending in a list of 4, receiving item 2 fills slot 2 while item 1 keeps
                    // being requested.
                    this._readingMissionSeq = (ushort)(this._readingMissionSeq + 1);
                }
            }).PermitReentry(MissionReadingTrigger.ReceivedMissionItem).Permit(MissionReadingTrigger.GotAllMissions, MissionReadingState.WritingAck).Permit(MissionReadingTrigger.Cancel, MissionReadingState.Off).Permit(MissionReadingTrigger.Timeout, MissionReadingState.Off).Permit(MissionReadingTrigger.Complete, MissionReadingState.Off);
            this._stateMachine.Configure(MissionReadingState.WritingAck).OnEntry(this.StartSendingAck).Permit(MissionReadingTrigger.Complete, MissionReadingState.Off).Permit(MissionReadingTrigger.Cancel, MissionReadingState.Off).Permit(MissionReadingTrigger.Timeout, MissionReadingState.Off);
        }

        /// <summary>
        /// These three properties expose the constructor's delegates, and the background loops call
        /// the delegates through them.
        /// </summary>
        public Func<ushort, Task> RequestMissionItemAsync
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._requestMissionItemAsync;
            }
        }

        public Func<Task> RequestMissionListAsync
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._requestMissionListAsync;
            }
        }

        public Func<Task> SendAckAsync
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._sendAckAsync;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Cancel()
        {
            // Every Fire in this class is made under this same lock, so transitions started from
            // the loops and from incoming messages never interleave.
            lock (this._stateMachine)
            {
                this._stateMachine.Fire(MissionReadingTrigger.Cancel);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Complete()
        {
            lock (this._stateMachine)
            {
                this._stateMachine.Fire(MissionReadingTrigger.Complete);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMissionCountReceived(ushort count)
        {
            lock (this._stateMachine)
            {
                this._stateMachine.Fire<ushort>(this._receivedMissionCountTrigger, count);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMissionItemReceived(IMission mission)
        {
            lock (this._stateMachine)
            {
                this._stateMachine.Fire<IMission>(this._receivedMissionItemTrigger, mission);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Task<MissionReadWriteResult> ReadMissionsAsync(int? millisecondsTimeout)
        {
            // One transition at a time: a transition that another thread is still finishing
            // (its entry into Off completes the previous task) ends before this one starts.
            lock (_stateMachine)
            {
                if (!this._stateMachine.IsInState(MissionReadingState.Off))
                {
                    // Ends any read in progress as canceled, completing its task, before this read
                    // resets the shared fields.
                    this.Cancel();
                }
                // Makes loops left over from the previous read exit on their next check.
                this._actionId++;
                if (this._stopwatch == null)
                {
                    this._stopwatch = Stopwatch.StartNew();
                }
                else
                {
                    this._stopwatch.Restart();
                }
                if (!millisecondsTimeout.HasValue)
                {
                    // Without a caller timeout, 2000 ms is the deadline for getting the count. The
                    // items phase then recomputes it from that count.
                    this._millisecondsTimeout = 2000;
                    this._shouldCalcTimeout = true;
                }
                else
                {
                    this._millisecondsTimeout = millisecondsTimeout.Value;
                    this._shouldCalcTimeout = false;
                }
                this._readingMissionSeq = 0;
                this._missions = null;
                // The task is not started here. Whoever awaits it waits until the machine next
                // enters Off.
                var task = this._currentTask = new Task<MissionReadWriteResult>(() => this._result);
                // Entering ReadingMissionCount launches the count-request loop.
                this._stateMachine.Fire(MissionReadingTrigger.Start);
                return task;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task ReadMissionsAsync()
        {
            int id = this._actionId;
            while (id == this._actionId && this._stateMachine.IsInState(MissionReadingState.ReadingMissionCount))
            {
                // The deadline runs from the start of the whole read, not from each attempt.
                if (this._stopwatch.ElapsedMilliseconds >= this._millisecondsTimeout)
                {
                    this.Timeout();
                    return;
                }
                await this.RequestMissionListAsync().ConfigureAwait(false);
                // Checked after the await so that a count arriving meanwhile stops the loop
                // without a further 100 ms wait.
                if (!this._stateMachine.IsInState(MissionReadingState.ReadingMissionCount))
                {
                    return;
                }
                await Task.Delay(100).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Task.Run moves the loop off the thread that fired the trigger, so the entry action
        /// returns at once and releases the lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartReadingMissionCount()
        {
            // A request that throws faults the loop; the continuation then ends the read as a
            // timeout, as it does for the other two loops below.
            Task.Run(this.ReadMissionsAsync).ContinueWith(t => this.Timeout(), TaskContinuationOptions.OnlyOnFaulted);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartReadingMissionItems()
        {
            Task.Run(this.ReadMissionItemsAsync).ContinueWith(t => this.Timeout(), TaskContinuationOptions.OnlyOnFaulted);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartSendingAck()
        {
            Task.Run(this.SendAcksAsync).ContinueWith(t => this.Timeout(), TaskContinuationOptions.OnlyOnFaulted);
        }
        /// <summary>
        /// Fired by the loops when the deadline passes and by the continuations on faults. It is
        /// ignored when the machine is already Off.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Timeout()
        {
            lock (this._stateMachine)
            {
                this._stateMachine.Fire(MissionReadingTrigger.Timeout);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task ReadMissionItemsAsync()
        {
            int id = this._actionId;
            // Stops on a new read, when the state leaves ReadingMissionItem, or once the request
            // index has reached the array length.
            while (id == this._actionId && this._readingMissionSeq < this._missions.Length && this._stateMachine.IsInState(MissionReadingState.ReadingMissionItem))
            {
                // Captured before awaiting so the request names the index current at the start of
                // this pass. The same index is re-requested every 100 ms until its item arrives.
                ushort readSeq = this._readingMissionSeq;
                if (this._stopwatch.ElapsedMilliseconds >= this._millisecondsTimeout)
                {
                    this.Timeout();
                    return;
                }
                await this.RequestMissionItemAsync(readSeq).ConfigureAwait(false);
                if (!this._stateMachine.IsInState(MissionReadingState.ReadingMissionItem))
                {
                    return;
                }
                await Task.Delay(100).ConfigureAwait(false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task SendAcksAsync()
        {
            // Sends the acknowledgement three times back to back, with no delay between sends,
            // then completes the read with a succeeded result.
            for (int i = 0; i < 3; i++)
            {
                await this.SendAckAsync().ConfigureAwait(false);
            }
            this.Complete();
        }
    }
}
