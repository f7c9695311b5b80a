/*
 * Contract for a byte-stream connection that is opened asynchronously, read and written through
 * offset/count buffer slices, and closed synchronously, with failures also reported through an
 * event.
 */
namespace PrireRa.Communication
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IConnection
    {
        event EventHandler<ExceptionThrownEventArgs> ExceptionThrown;

        bool IsOpen { get; }

        string SuggestedId { get; }

        string SuggestedName { get; }

        void Close();
        Task OpenAsync();
        Task<int> ReadAsync(byte[] buffer, int offset, int count);
        /// <summary>
        /// The token lets a caller give up on a pending read.
        /// </summary>
        Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token);
        Task WriteAsync(byte[] buffer, int offset, int count);
    }
}
