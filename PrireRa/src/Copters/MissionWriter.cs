/*
 * Uploads a list of missions through a request-and-acknowledge exchange and reports the outcome
 * through a task. WriteMissionsAsync numbers the missions, creates an unstarted result task and
 * fires Start. The count is then resent every 100 ms until the other side requests an item. Each
 * item request re-enters the item state and resends that item. An ack, cancel, timeout or the
 * last-item fallback moves the machine back to Off, and entering Off completes the task. Every
 * trigger is fired under a lock on the state machine, and the send loops stop once _actionId
 * changes or the state moves on.
 */
using static PrireRa.Protocols.MAVLink;
using Stateless;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
namespace PrireRa.Copters
{
	internal class MissionWriter
	{
		/// <summary>
		/// Seq of the item currently being resent. A newer request overwrites it, which ends the
		/// loop for the older seq.
		/// </summary>
		private ushort _writingMissionSeq;
		private readonly StateMachine<MissionWritingState, MissionWritingTrigger> _stateMachine;
		private readonly StateMachine<MissionWritingState, MissionWritingTrigger>.TriggerWithParameters<ushort> _receivedRequestTrigger;
		private readonly StateMachine<MissionWritingState, MissionWritingTrigger>.TriggerWithParameters<MAV_MISSION_RESULT> _receivedAckTrigger;
		private IList<IMission> _missions;
		private Task<MissionReadWriteResult> _currentTask;
		private Stopwatch _stopwatch;
		private int _millisecondsTimeout;
		private MissionReadWriteResult _result;
		/// <summary>
		/// Incremented by each WriteMissionsAsync. Send loops capture it and stop when it changes,
		/// so loops left from an earlier write end once a new one starts.
		/// </summary>
		private int _actionId;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MissionWriter(Func<ushort, Task> writeMissionCountAsync, Func<IMission, Task> writeMissionItemAsync)
		{
			_stateMachine = new StateMachine<MissionWritingState, MissionWritingTrigger>(MissionWritingState.Off);
			WriteMissionCountAsync = writeMissionCountAsync;
			WriteMissionItemAsync = writeMissionItemAsync;
			_receivedRequestTrigger = _stateMachine.SetTriggerParameters<ushort>(MissionWritingTrigger.ReceivedRequest);
			_receivedAckTrigger = _stateMachine.SetTriggerParameters<MAV_MISSION_RESULT>(MissionWritingTrigger.ReceivedAck);
			// An empty handler makes triggers that the current state does not permit, such as an
			// ack or a timeout while Off, be ignored instead of throwing.
			_stateMachine.OnUnhandledTrigger((state, trigger) =>
			{
			});
			_stateMachine.Configure(MissionWritingState.Off).OnEntryFrom(_receivedAckTrigger, delegate(MAV_MISSION_RESULT ackResult)
			{
				// Only MAV_MISSION_ACCEPTED is reported as Succeeded; every other ack result is
				// Failed.
				this._result = new MissionReadWriteResult(ackResult == MAV_MISSION_RESULT.MAV_MISSION_ACCEPTED ? MissionReadWriteResultType.Succeeded : MissionReadWriteResultType.Failed)
				{
					Info = ToInfo(ackResult)
				};
			}).OnEntryFrom(MissionWritingTrigger.Cancel, () =>
			{
				this._result = MissionReadWriteResult.CreateCanceledResult();
			}).OnEntryFrom(MissionWritingTrigger.Timeout, () =>
			{
				this._result = MissionReadWriteResult.CreateTimeoutResult();
			}).OnEntryFrom(MissionWritingTrigger.ConsiderSucceeded, () =>
			{
				this._result = new MissionReadWriteResult(MissionReadWriteResultType.Succeeded)
				{
					Info = "Overtime succeeded"
				};
			}).OnEntry(() =>
			{
				// Registered after the OnEntryFrom handlers that set _result, so the elapsed time
				// is appended to that result's Info. Running the stored task synchronously is what
				// completes the task that WriteMissionsAsync returned.
				this._result.Info += $"Exeucted elapsed:{this._stopwatch.Elapsed}";
				this._currentTask?.RunSynchronously();
				this._stopwatch.Stop();
			}).Permit(MissionWritingTrigger.Start, MissionWritingState.WritingMissionCount);
			_stateMachine.Configure(MissionWritingState.WritingMissionCount).OnEntry(StartWritingMissionCount).Permit(MissionWritingTrigger.ReceivedRequest, MissionWritingState.WritingMissionItem)
                .Permit(MissionWritingTrigger.Cancel, MissionWritingState.Off).Permit(MissionWritingTrigger.Timeout, MissionWritingState.Off);
			// Each new ReceivedRequest re-enters this state with its seq and starts a new send
			// loop. The previous loop sees _writingMissionSeq change and stops.
			_stateMachine.Configure(MissionWritingState.WritingMissionItem).OnEntryFrom(_receivedRequestTrigger, StartWritingMissionItem).PermitReentry(MissionWritingTrigger.ReceivedRequest)
				.Permit(MissionWritingTrigger.ReceivedAck, MissionWritingState.Off)
				.Permit(MissionWritingTrigger.Cancel, MissionWritingState.Off)
				.Permit(MissionWritingTrigger.Timeout, MissionWritingState.Off)
				.Permit(MissionWritingTrigger.ConsiderSucceeded, MissionWritingState.Off);
		}
		public Func<ushort, Task> WriteMissionCountAsync { get; }
		public Func<IMission, Task> WriteMissionItemAsync { get; }
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Cancel()
		{
			lock (_stateMachine)
			{
				_stateMachine.Fire(MissionWritingTrigger.Cancel);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnAckReceived(MAV_MISSION_RESULT result)
		{
			lock (_stateMachine)
			{
				_stateMachine.Fire(_receivedAckTrigger, result);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnMissionItemRequested(ushort seq)
		{
			lock (_stateMachine)
			{
				_stateMachine.Fire(_receivedRequestTrigger, seq);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<MissionReadWriteResult> WriteMissionsAsync(IList<IMission> missions, int millisecondsTimeout)
		{
			// One transition at a time: a transition that another thread is still finishing
			// (its entry into Off completes the previous task) ends before this one starts.
			lock (_stateMachine)
			{
				if(!_stateMachine.IsInState(MissionWritingState.Off))
				{
					// Fired under the same lock, which this thread may re-enter, so the previous
					// write ends with a canceled result before the new one begins.
					Cancel();
				}
				this._actionId++;
				if(this._stopwatch == null)
				{
					this._stopwatch = Stopwatch.StartNew();
				}
				else
				{
					this._stopwatch.Restart();
				}
				this._millisecondsTimeout = millisecondsTimeout;
				this._writingMissionSeq = 0;
				this._missions = missions;
				// Sequence becomes the list index, so a requested seq of 2 sends missions[2].
				for(ushort num = 0; num < missions.Count; num++)
				{
					missions[num].Sequence = num;
				}
				// The task is created before Start fires, so a timeout that the send loop hits at once
				// still finds it, and is never started here; only entry into Off runs it.
				var task = _currentTask = new Task<MissionReadWriteResult>(() => this._result);
				this._stateMachine.Fire(MissionWritingTrigger.Start);
				return task;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string ToInfo(MAV_MISSION_RESULT ackResult)
		{
			// Info text drops the enum name's first four characters, e.g. MAV_MISSION_ACCEPTED
			// becomes MISSION_ACCEPTED. A name shorter than four characters, such as the digits an
			// undefined value prints, is returned whole.
			string text = ackResult.ToString();
			text = ((text == "MAV_RESULT_ACCEPTED") ? "ACK ACCEPTED" : text);
			if(text.Length < 4)
			{
				return text;
			}
			return text.Substring(4);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ConsiderSucceeded()
		{
			lock (_stateMachine)
			{
				this._stateMachine.Fire(MissionWritingTrigger.ConsiderSucceeded);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StartWritingMissionCount()
		{
			// A send that throws faults this loop, and the OnlyOnFaulted continuation then ends
			// the write as a timeout.
			Task.Run(async delegate
			{
				int actionId = this._actionId;
				// Resends the count while this write is current and still waiting. A request that
				// moves the state to WritingMissionItem ends the loop.
				while (actionId == this._actionId && this._stateMachine.IsInState(MissionWritingState.WritingMissionCount))
				{
					if (this._stopwatch.ElapsedMilliseconds >= this._millisecondsTimeout)
					{
						this.Timeout();
						break;
					}
					await this.WriteMissionCountAsync((ushort)this._missions.Count);
					if (!this._stateMachine.IsInState(MissionWritingState.WritingMissionCount))
					{
						break;
					}
					await Task.Delay(100).ConfigureAwait(false);
				}
			}).ContinueWith(t => this.Timeout(), TaskContinuationOptions.OnlyOnFaulted);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StartWritingMissionItem(ushort seq)
		{
			// Captured before the loop starts, so the loop belongs to the write that was current
			// when this request arrived.
			int actionId = this._actionId;
			this._writingMissionSeq = seq;
			Task.Run(async delegate
			{
				int j = 0;
				while (actionId == this._actionId && this._writingMissionSeq == seq && this._stateMachine.IsInState(MissionWritingState.WritingMissionItem))
				{
					if (this._stopwatch.ElapsedMilliseconds >= this._millisecondsTimeout)
					{
						this.Timeout();
						break;
					}
					await this.WriteMissionItemAsync(this._missions[seq]);
					j++;
					if (this._writingMissionSeq != seq || !this._stateMachine.IsInState(MissionWritingState.WritingMissionItem))
					{
						break;
					}
					// If the last item draws no ack, the write is treated as succeeded after its
					// 7th send, with six 100 ms pauses between sends. It then ends with Info
					// "Overtime succeeded".
					if (seq == this._missions.Count - 1 && j >= 7)
					{
						this.ConsiderSucceeded();
						break;
					}
					await Task.Delay(100).ConfigureAwait(false);
				}
				// A send that throws, or a requested seq beyond the list, faults this loop; the
				// continuation below then ends the write as a timeout.
			}).ContinueWith(t => this.Timeout(), TaskContinuationOptions.OnlyOnFaulted);
		}
		/// <summary>
		/// Fired by send loops on an elapsed timeout or a fault. Once in Off it is ignored, so a
		/// late timeout after an ack has no effect.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Timeout()
		{
			lock (_stateMachine)
			{
				this._stateMachine.Fire(MissionWritingTrigger.Timeout);
			}
		}
	}
}
