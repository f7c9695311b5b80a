using PrireRa.Copters;
using PrireRa.Protocols;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.FileTransfer
{
    /// <summary>
    /// How a file transfer ended.
    /// </summary>
    public enum FileTransferResult
    {
        Succeeded,
        Failed,
        Canceled,
        Timeout
    }

    /// <summary>
    /// Progress of a file transfer, in data packets.
    /// </summary>
    public class ProgressReport
    {
        public ProgressReport(int sentPackets, int totalPackets)
        {
            SentPackets = sentPackets;
            TotalPackets = totalPackets;
        }

        public int SentPackets { get; }

        public int TotalPackets { get; }
    }

    /// <summary>
    /// Sends a file to the flight controller over the copter's file-transfer commands: the file
    /// info (TELL_COPTER), the transfer mode, the data in ENCAPSULATED_DATA packets, a socket-info
    /// check that names missing packets (they are sent again), then the rename and use-file
    /// commands. Each command waits for the copter's acknowledgement; a result other than 0 fails
    /// the transfer.
    /// </summary>
    internal sealed class FileSender : IDisposable
    {
        /// <summary>Bytes of file data in one ENCAPSULATED_DATA packet.</summary>
        private const int PacketSize = 252;
        private const int AckTimeout = 3000;

        private readonly EHCopter _copter;
        private CancellationTokenSource _cts = new CancellationTokenSource();

        public FileSender(EHCopter copter)
        {
            _copter = copter;
        }

        internal FileSendingState State { get; private set; }

        public Task<FileTransferResult> SendFileAsync(FileType fileType, string filename, int millisecondsTimeout, IProgress<ProgressReport> progress)
        {
            return RunAsync(millisecondsTimeout, async token =>
            {
                byte[] file = File.ReadAllBytes(filename);
                State = FileSendingState.SendingFileInfo;
                if (!await SendFileInfoAsync((int)fileType, 0, file, token))
                    return FileTransferResult.Failed;
                if (!await SendFileDataAsync(file, progress, token))
                    return FileTransferResult.Failed;
                State = FileSendingState.Renaming;
                if (!await AcknowledgedAsync(() => _copter.InternalCopter.SendRenameCommandAsync(fileType), token))
                    return FileTransferResult.Failed;
                State = FileSendingState.SendingUseFileCommand;
                return await AcknowledgedAsync(() => _copter.InternalCopter.SendUseFileCommandAsync(), token)
                    ? FileTransferResult.Succeeded : FileTransferResult.Failed;
            });
        }

        /// <summary>
        /// An over-the-air update of a board: the file info names the board, then the sizes of the
        /// file's parts and the board's serial number go out as data packets before the file.
        /// </summary>
        public Task<FileTransferResult> SendOTAFileAsync(string filename, ushort boardNum, string SNCode, int[] fileSizes, int millisecondsTimeout, IProgress<ProgressReport> progress)
        {
            return RunAsync(millisecondsTimeout, async token =>
            {
                byte[] file = File.ReadAllBytes(filename);
                State = FileSendingState.SendingOTAFileInfo;
                if (!await SendFileInfoAsync(0, boardNum, file, token))
                    return FileTransferResult.Failed;
                State = FileSendingState.SendingOTAFileSize;
                var sizes = new byte[fileSizes.Length * 4];
                for (int i = 0; i < fileSizes.Length; i++)
                    BitConverter.GetBytes(fileSizes[i]).CopyTo(sizes, i * 4);
                await _copter.SendEncapsulatedDataAsync(0, sizes);
                State = FileSendingState.SendingOTASNCode;
                await _copter.SendEncapsulatedDataAsync(0, Encoding.ASCII.GetBytes(SNCode ?? string.Empty));
                return await SendFileDataAsync(file, progress, token) ? FileTransferResult.Succeeded : FileTransferResult.Failed;
            });
        }

        public void Cancel()
        {
            _cts.Cancel();
        }

        public void Dispose()
        {
            _cts.Cancel();
            _cts.Dispose();
        }

        private async Task<FileTransferResult> RunAsync(int millisecondsTimeout, Func<CancellationToken, Task<FileTransferResult>> transfer)
        {
            _cts = new CancellationTokenSource();
            using (var timeout = new CancellationTokenSource(millisecondsTimeout))
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, timeout.Token))
            {
                try
                {
                    return await transfer(linked.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return _cts.IsCancellationRequested ? FileTransferResult.Canceled : FileTransferResult.Timeout;
                }
                finally
                {
                    State = FileSendingState.Off;
                }
            }
        }

        private Task<bool> SendFileInfoAsync(float fileType, float operateCode, byte[] file, CancellationToken token)
        {
            // crc_calculate skips the first byte (a frame's start byte), so the file goes in after one.
            var framed = new byte[file.Length + 1];
            file.CopyTo(framed, 1);
            ushort crc = MavlinkCRC.crc_calculate(framed, framed.Length);
            int packets = (file.Length + PacketSize - 1) / PacketSize;
            return AcknowledgedAsync(() => _copter.SendFileInfoAsync(fileType, operateCode, packets,
                file.Length & 0xFFFF, file.Length >> 16, crc & 0xFF, crc >> 8), token);
        }

        private async Task<bool> SendFileDataAsync(byte[] file, IProgress<ProgressReport> progress, CancellationToken token)
        {
            State = FileSendingState.SendingTransMode;
            if (!await AcknowledgedAsync(() => _copter.SendFileTransModeAsync(1), token))
                return false;
            State = FileSendingState.SendingData;
            int packets = (file.Length + PacketSize - 1) / PacketSize;
            int from = 0, to = packets - 1;
            while (true)
            {
                for (int seq = from; seq <= to; seq++)
                {
                    token.ThrowIfCancellationRequested();
                    int length = Math.Min(PacketSize, file.Length - seq * PacketSize);
                    var chunk = new byte[length];
                    Array.Copy(file, seq * PacketSize, chunk, 0, length);
                    await _copter.SendEncapsulatedDataAsync((ushort)seq, chunk);
                    progress?.Report(new ProgressReport(seq + 1, packets));
                }
                // The copter answers the check with the range of packets it is missing, or with a
                // check result of 0 when it holds them all.
                State = FileSendingState.SendingSocketInfo;
                if (!await WaitForAsync(h => _copter.SocketInfoReceived += h, h => _copter.SocketInfoReceived -= h,
                    () => _copter.CheckSocketInfoAsync(), token))
                    return false;
                if (_copter.SocketInfo_Check_Result == 0)
                    return true;
                from = _copter.Min_Packet_Num;
                to = Math.Min(_copter.Max_Packet_Num, packets - 1);
                State = FileSendingState.SendingData;
            }
        }

        private async Task<bool> AcknowledgedAsync(Func<Task> send, CancellationToken token)
        {
            return await WaitForAsync(h => _copter.TellCopterResultReceived += h, h => _copter.TellCopterResultReceived -= h, send, token)
                && _copter.Tellcopter_Result == 0;
        }

        /// <summary>
        /// Sends and waits for the answering event, for at most AckTimeout.
        /// </summary>
        private static async Task<bool> WaitForAsync(Action<EventHandler> subscribe, Action<EventHandler> unsubscribe, Func<Task> send, CancellationToken token)
        {
            var answered = new TaskCompletionSource<bool>();
            EventHandler handler = (s, e) => answered.TrySetResult(true);
            subscribe(handler);
            try
            {
                await send().ConfigureAwait(false);
                var done = await Task.WhenAny(answered.Task, Task.Delay(AckTimeout, token)).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();
                return done == answered.Task;
            }
            finally
            {
                unsubscribe(handler);
            }
        }
    }
}
