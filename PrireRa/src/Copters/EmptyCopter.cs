/*
 * Supplies one shared do-nothing copter. Most calls return an already-completed task or a fixed
 * result such as 0, true, an empty array or a success mission result, while the log-file and
 * compass-calibration calls throw. The single instance is built by the static constructor and
 * reached through Instance. It starts on EmptyConnection.Instance, which a caller may replace
 * through Connection. The two events keep their handler lists with lock-free compare-and-swap
 * loops, so concurrent add and remove calls don't lose handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using PrireRa.Geography;
using PrireRa.Communication;
using PrireRa.Props;

namespace PrireRa.Copters
{
    public class EmptyCopter : CopterImplSharedPart, ICopter
    {
        /// <summary>
        /// Backing delegate for CalibratingCompass; null until the first handler is added, and
        /// changed only through the compare-and-swap accessors below.
        /// </summary>
        private System.EventHandler<CalibratingCompassEventArgs> calibratingCompass;

        /// <summary>
        /// Backing delegate for GotLogData, updated the same way.
        /// </summary>
        private System.EventHandler gotLogData;

        /// <summary>
        /// Set once by the static constructor and returned by Instance; readonly keeps it from
        /// being replaced later.
        /// </summary>
        static readonly EmptyCopter instance;

        IConnection connection;

        /// <summary>
        /// Runs once, before the type is first used, so every reader of Instance gets the same
        /// object.
        /// </summary>
        static EmptyCopter()
        {
            instance = new EmptyCopter();
        }

        /// <summary>
        /// Private, so no other code can create a second instance.
        /// </summary>
        private EmptyCopter()
        {
            // Starts on the shared empty connection rather than leaving the field unset.
            connection = EmptyConnection.Instance;
            id = "EmptyCopter";
        }

        public static EmptyCopter Instance { get { return instance; } }

        /// <summary>
        /// The setter accepts any value, including null, without checks.
        /// </summary>
        public IConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        private readonly string id;
        public string Id { get { return id; } }

        /// <summary>
        /// Ignores the source; this copter keeps no avatar state.
        /// </summary>
        public void UpdateAvatarSource(IAvatarSource source)
        {
        }

        /// <summary>
        /// 连接飞行器
        /// </summary>
        /// <returns></returns>
        public Task ConnectAsync() => TaskUtils.CompletedTask;

        /// <summary>
        /// A call with no arguments binds to the parameterless overload above, because C# prefers
        /// the candidate that needs no omitted optional parameter; both return a completed task.
        /// </summary>
        public Task ConnectAsync(AdaptationType type = AdaptationType.Unknown) => TaskUtils.CompletedTask;

        /// <summary>
        /// 断开飞行器的连接
        /// </summary>
        /// <returns></returns>
        public Task DisconnectAsync() => TaskUtils.CompletedTask;

        public Task GetCopterDataAsync() => TaskUtils.CompletedTask;

        /// <summary>
        /// 停止发送飞行数据流数据
        /// </summary>
        /// <returns></returns>
        public Task StopAllCopterDataAsync() => TaskUtils.CompletedTask;

        /// <summary>
        /// Stream id and rate are ignored; no data is requested.
        /// </summary>
        public Task RequestSpecialDataAsync(byte datastreamid, byte rate) => TaskUtils.CompletedTask;

        /// <summary>
        /// 获取某个参数
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task<float> GetParamAsync(System.String paramName, Int32 millisecondsTimeout = -1)
            => System.Threading.Tasks.Task.FromResult(0f);

        /// <summary>
        /// 上锁
        /// </summary>
        /// <returns></returns>
        public Task LockAsync() => TaskUtils.CompletedTask;

        /// <summary>
        /// Overrides of the shared base: channel and mobile-control updates are dropped.
        /// </summary>
        public override Task SetChannelsAsync() => TaskUtils.CompletedTask;

        public override Task SetMobileControlAsync() => TaskUtils.CompletedTask;

        /// <summary>
        /// Marked async with an empty body, so it returns a task that is already finished and
        /// ignores all sixteen channel values, null or not.
        /// </summary>
        public override async Task SetChannelsAsyncInner(ushort? ch1 = null, ushort? ch2 = null, ushort? ch3 = null,
            ushort? ch4 = null, ushort? ch5 = null, ushort? ch6 = null, ushort? ch7 = null, ushort? ch8 = null,
            ushort? ch9 = null, ushort? ch10 = null, ushort? ch11 = null, ushort? ch12 = null, ushort? ch13 = null,
            ushort? ch14 = null, ushort? ch15 = null, ushort? ch16 = null)
        {
        }

        /// <summary>
        /// 设置某个参数
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="value"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task SetParamAsync(System.String paramName, System.Single value, Int32 millisecondsTimeout = -1) => TaskUtils.CompletedTask;

        /// <summary>
        /// 开始配对
        /// </summary>
        /// <returns></returns>
        public Task StartPairingAsync() => TaskUtils.CompletedTask;

        /// <summary>
        /// 停止配对
        /// </summary>
        /// <returns></returns>
        public Task StopPairingAsync() => TaskUtils.CompletedTask;

        /// <summary>
        /// 起飞
        /// </summary>
        /// <returns></returns>
        public Task<Boolean> TakeOffAsync(float alt = 10) => System.Threading.Tasks.Task.FromResult(true);

        /// <summary>
        /// 解锁
        /// </summary>
        /// <returns></returns>
        public Task UnlockAsync() => TaskUtils.CompletedTask;

        /// <summary>
        /// Reports success for any mode and timeout; no mode is stored.
        /// </summary>
        internal override Task<Boolean> SetModeCoreAsync(FlightMode mode, Int32 millisecondsTimeout = 5000) => System.Threading.Tasks.Task.FromResult(true);

        /// <summary>
        /// Coordinates and altitude are discarded.
        /// </summary>
        protected override Task FlyToCoreAsync(double lat, double lng, float alt) => TaskUtils.CompletedTask;

        /// <summary>
        /// The file, transfer-mode and socket calls below accept their arguments and complete at
        /// once; no bytes are sent or checked.
        /// </summary>
        public Task SendFileInfoAsync(float filetype, float operatecode, float packetnumber, float filesizelow, float filesizehigh, float fileCRCLow, float fileCRCHigh)
            => TaskUtils.CompletedTask;

        public Task SendFileTransModeAsync(float filetransmode)
            => TaskUtils.CompletedTask;

        public Task SendSocketInfoAsync(ushort min_packet_num, ushort max_packet_num, ushort last_max_seq, byte packet_count, byte check_result)
            => TaskUtils.CompletedTask;

        public Task CheckSocketInfoAsync()
            => TaskUtils.CompletedTask;

        public Task SendEncapsulatedDataAsync(ushort seqnr, byte[] data)
            => TaskUtils.CompletedTask;

        public Task GetSeatsInfoAsync()
            => TaskUtils.CompletedTask;

        public Task DoCameraAsync(byte seq, CameraCommand command, byte ack = 1, byte length = 2,
            byte[] data = null)
            => TaskUtils.CompletedTask;

        /// <summary>
        /// Gives a new zero-length array on each call rather than null, so callers can read Length
        /// without a null check; cmd, data and timeout are ignored.
        /// </summary>
        public Task<byte[]> GetCANDataAsync(byte cmd, byte[] data, Int32 dataLen, Int32 millisecondsTimeout = 10000)
            => System.Threading.Tasks.Task.FromResult(new byte[0]);

        public Task InterruptLowPowerReturn() => TaskUtils.CompletedTask;

        public Task RecoverLowPowerReturn() => TaskUtils.CompletedTask;

        /// <summary>
        /// Returns Unknown rather than a success value, unlike TakeOffAsync and the mode switch.
        /// </summary>
        public Task<DoCameraCommandResult> DoNewCameraCommandAsync(byte seq, NewCameraCommand command, byte uvCode = 0)
            => System.Threading.Tasks.Task.FromResult(DoCameraCommandResult.Unknown);

        public Task RebootAsync(bool bootloaderMode = false) => TaskUtils.CompletedTask;

        /// <summary>
        /// Because the method is async, the exception is not thrown at the call; it is stored in
        /// the returned task and surfaces when that task is awaited, and the callback is never
        /// invoked.
        /// </summary>
        public async Task<List<LogFileListItem>> GetLogFileList(CancellationTokenSource cts, Action<LogFileListItem> gotItemCallback = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same pattern: NotSupportedException arrives through the awaited task, not at the call.
        /// </summary>
        public async Task<string> GetLogFile(LogFileListItem logItem, string savePath, CancellationTokenSource cts = null)
        {
            throw new NotSupportedException();
        }

        public event System.EventHandler<CalibratingCompassEventArgs> CalibratingCompass
        {
            add
            {
                // Snapshot of the current list; each pass builds a new combined delegate from it.
                var eventHandler = calibratingCompass;
                System.EventHandler<CalibratingCompassEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (System.EventHandler<CalibratingCompassEventArgs>)System.Delegate.Combine(eventHandler2, value);
                    // Writes the new list only if the field still equals the snapshot, and returns
                    // what the field held; if another thread changed it meanwhile, the loop
                    // retries with that newer list. Example: snapshot A, another thread makes it
                    // A+B, the swap fails and returns A+B, and the next pass writes A+B+value.
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref calibratingCompass, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            // Delegate.Remove returns the list unchanged when value is not in it, so the swap then
            // writes back the same list and the loop ends after one pass.
            remove
            {
                var eventHandler = calibratingCompass;
                System.EventHandler<CalibratingCompassEventArgs> eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (System.EventHandler<CalibratingCompassEventArgs>)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref calibratingCompass, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Same lock-free add and remove scheme as CalibratingCompass, for the plain EventHandler
        /// list.
        /// </summary>
        public event System.EventHandler GotLogData
        {
            add
            {
                var eventHandler = gotLogData;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (System.EventHandler)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref gotLogData, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
            remove
            {
                var eventHandler = gotLogData;
                System.EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    var value2 = (System.EventHandler)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref gotLogData, value2, eventHandler2);
                } while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Both mission-list calls report success without reading or writing anything; the list
        /// passed to write is not inspected, even when null or empty.
        /// </summary>
        public Task<MissionReadWriteResult> ReadMissionListAsync(Int32? millisecondsTimeout = null)
        {
            return Task.FromResult(MissionReadWriteResult.CreateSucceededResult());
        }

        public Task<MissionReadWriteResult> WriteMissionListAsync(IList<IMission> missions, Int32? millisecondsTimeout = null)
        {
            return Task.FromResult(MissionReadWriteResult.CreateSucceededResult());
        }

        /// <summary>
        /// The Task&lt;MissionReadWriteResult&gt; is returned as a plain Task, so callers see only
        /// completion, not the result.
        /// </summary>
        public Task WriteMissionAsync(IMission mission)
        {
            return Task.FromResult(MissionReadWriteResult.CreateSucceededResult());
        }

        /// <summary>
        /// Unlike the async methods, these two throw synchronously at the call.
        /// </summary>
        public void StartCalibratingCompass() => throw new NotImplementedException();

        public void StopCalibratingCompass() => throw new NotImplementedException();
    }
}
