/*
 * Pairs a data item with a result that is supplied later and can be awaited. The constructor
 * builds a task that is not started, and Complete stores the value and starts it. Anything
 * awaiting the object therefore resumes only after Complete has run.
 */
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
            // The task stays in the Created state until Complete starts it, and the lambda reads
            // _result only then, after it has been set.
            _task = new Task<TResult>(() => _result);
        }

        public TData Data { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Complete(TResult result)
        {
            // Only the first Complete stores its result and starts the task; a later call
            // changes nothing.
            if (_task.Status == TaskStatus.Created)
            {
                _result = result;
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
