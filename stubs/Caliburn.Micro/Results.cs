// Stand-in for Caliburn.Micro (not served here): IResult and Task.AsResult (3.x shape). No WPF types.
using System;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public interface IResult
    {
        void Execute(CoroutineExecutionContext context);

        event EventHandler<ResultCompletionEventArgs> Completed;
    }

    public class CoroutineExecutionContext
    {
        public object Source { get; set; }

        public object View { get; set; }

        public object Target { get; set; }
    }

    public class ResultCompletionEventArgs : EventArgs
    {
        public Exception Error { get; set; }

        public bool WasCancelled { get; set; }
    }

    public static class TaskExtensions
    {
        public static IResult AsResult(this Task task) => new TaskResult(task);

        public static IResult AsResult<TResult>(this Task<TResult> task) => new TaskResult(task);

        /// <summary>A result that completes when its task does.</summary>
        private sealed class TaskResult : IResult
        {
            private readonly Task task;

            public TaskResult(Task task)
            {
                this.task = task ?? throw new ArgumentNullException(nameof(task));
            }

            public event EventHandler<ResultCompletionEventArgs> Completed;

            public void Execute(CoroutineExecutionContext context)
            {
                if (task.IsCompleted)
                {
                    OnCompleted(task);
                }
                else
                {
                    task.ContinueWith(OnCompleted, TaskContinuationOptions.ExecuteSynchronously);
                }
            }

            private void OnCompleted(Task finished)
            {
                var error = finished.Exception == null ? null
                    : finished.Exception.InnerExceptions.Count == 1 ? finished.Exception.InnerException : finished.Exception;
                Completed?.Invoke(this, new ResultCompletionEventArgs { Error = error, WasCancelled = finished.IsCanceled });
            }
        }
    }
}
