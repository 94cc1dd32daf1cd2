using System;
using System.Windows.Input;

namespace Kindlian.ViewModels
{
    /// <summary>
    /// A command that runs a delegate. CanExecuteChanged is raised only by InvalidateCanExecute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        /// <summary>
        /// Tells bound controls to ask CanExecute again; raised on the UI thread.
        /// </summary>
        public void InvalidateCanExecute()
        {
            Caliburn.Micro.Execute.OnUIThread(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }
    }
}
