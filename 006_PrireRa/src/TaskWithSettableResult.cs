using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrireRa
{
    public class TaskWithSettableResult<TData, TResult>
    {
        private Task<TResult> _task;
        private TResult _result;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskWithSettableResult()
        {
            // The task stays unstarted until Complete runs, so awaiting it waits for the result.
            _task = new Task<TResult>(() => _result);
        }

        public TData Data { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Complete(TResult result)
        {
            _result = result;
            // Only the first Complete starts the task; a later call changes the field, but the
            // finished task keeps the value it already read.
            if (_task.Status == TaskStatus.Created)
            {
                _task.Start();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TaskAwaiter<TResult> GetAwaiter()
        {
            return _task.GetAwaiter();
        }
    }
}
