// Stand-in for Caliburn.Micro (not served here): Execute, running actions on the UI thread
// (3.x shape). Uses only WindowsBase's Dispatcher, through BeginInvoke(priority, delegate), which Mono's
// WindowsBase also has; without a captured dispatcher actions run directly. Also Task.AsResult.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public static class Execute
    {
        private static Dispatcher dispatcher;

        /// <summary>Always false here: there is no designer host.</summary>
        public static bool InDesignMode => false;

        /// <summary>Captures the dispatcher of the calling (UI) thread.</summary>
        public static void InitializeWithDispatcher()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void OnUIThread(this Action action)
        {
            var current = dispatcher;
            if (current == null || current.CheckAccess())
            {
                action();
            }
            else
            {
                // Queued and waited for here: Mono's Dispatcher.Invoke from another thread never returns.
                Exception error = null;
                var done = new ManualResetEventSlim();
                var operation = current.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                operation.Aborted += (s, e) => done.Set();
                if (operation.Status == DispatcherOperationStatus.Aborted)
                {
                    done.Set();
                }

                done.Wait();
                if (error != null)
                {
                    ExceptionDispatchInfo.Capture(error).Throw();
                }
            }
        }

        /// <summary>Runs the action on the UI thread; the task completes after it ran.</summary>
        public static Task OnUIThreadAsync(this Action action)
        {
            var completion = new TaskCompletionSource<object>();
            Action run = () =>
            {
                try
                {
                    action();
                    completion.SetResult(null);
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            };

            var current = dispatcher;
            if (current == null || current.CheckAccess())
            {
                run();
            }
            else
            {
                current.BeginInvoke(DispatcherPriority.Normal, run);
            }

            return completion.Task;
        }
    }

    public static class TaskExtensions
    {
        /// <summary>Only the call shape of Caliburn's AsResult: nothing here runs results, so the task is returned as it is.</summary>
        public static Task<TResult> AsResult<TResult>(this Task<TResult> task) => task;
    }
}
