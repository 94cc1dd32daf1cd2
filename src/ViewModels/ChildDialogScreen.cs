using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using MahApps.Metro.SimpleChildWindow;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// A screen shown as a child window over the main window. Show binds the view, waits until
    /// the window is closed, then raises ViewClosingFinished with DialogResult set. The view is
    /// kept as object so the class loads without WPF (under Mono); only Show and CloseView touch it.
    /// </summary>
    public class ChildDialogScreen : Screen
    {
        private object view;

        /// <summary>
        /// True only when the dialog was confirmed; closing it any other way leaves it false.
        /// </summary>
        public bool DialogResult { get; set; }

        public event EventHandler ViewClosingFinished;

        public async Task Show(ChildWindow view)
        {
            this.view = view;
            ViewModelBinder.Bind(this, view, null);
            ((IActivate)this).Activate();

            await Application.Current.MainWindow.ShowChildWindowAsync(view);

            ((IDeactivate)this).Deactivate(true);
            this.view = null;
            ViewClosingFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes the shown view; does nothing when no view is shown.
        /// </summary>
        public void Close()
        {
            if (view != null)
                CloseView(view);
        }

        public virtual void Cancel()
        {
            DialogResult = false;
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CloseView(object view)
        {
            ((ChildWindow)view).Close();
        }
    }
}
