// Stand-in for MaterialDesignThemes.Wpf (not served here): SnackbarMessageQueue, showing queued messages
// one after another, each for a set time, in the snackbars that use the queue. No WPF types in its
// fields or signatures (WindowsBase's Dispatcher only), so the view models holding it load without WPF.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>What the queue needs of a snackbar: its dispatcher, show and hide.</summary>
    internal interface ISnackbarDisplay
    {
        Dispatcher Dispatcher { get; }

        void ShowMessage(object content);

        void HideMessage();
    }

    public class SnackbarMessageQueue
    {
        private readonly object gate = new object();
        private readonly Queue<object> pending = new Queue<object>();
        private readonly List<ISnackbarDisplay> displays = new List<ISnackbarDisplay>();
        private readonly TimeSpan messageDuration;
        private bool showing;

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            this.messageDuration = messageDuration;
        }

        /// <summary>
        /// Queues a message (any thread). It is shown after the ones before it; while no snackbar uses
        /// the queue, messages wait.
        /// </summary>
        public void Enqueue(object content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            lock (gate)
            {
                pending.Enqueue(content);
            }
            ShowNext();
        }

        internal void Attach(ISnackbarDisplay display)
        {
            lock (gate)
            {
                if (!displays.Contains(display))
                {
                    displays.Add(display);
                }
            }
            ShowNext();
        }

        internal void Detach(ISnackbarDisplay display)
        {
            lock (gate)
            {
                displays.Remove(display);
            }
        }

        private void ShowNext()
        {
            object content;
            ISnackbarDisplay[] targets;
            lock (gate)
            {
                if (showing || pending.Count == 0 || displays.Count == 0)
                {
                    return;
                }
                showing = true;
                content = pending.Dequeue();
                targets = displays.ToArray();
            }
            foreach (var display in targets)
            {
                display.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => display.ShowMessage(content)));
            }
            Task.Delay(messageDuration).ContinueWith(t =>
            {
                foreach (var display in targets)
                {
                    display.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(display.HideMessage));
                }
                lock (gate)
                {
                    showing = false;
                }
                ShowNext();
            });
        }
    }
}
