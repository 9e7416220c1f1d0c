using System;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.Core
{
    /// <summary>
    /// Command of the view models; CanExecute is queried again whenever WPF suggests a requery.
    /// </summary>
    public class RelayCommand : AbstractCommand
    {
        public RelayCommand(Action<object> execute) : base(execute)
        {
        }

        public RelayCommand(Action<object> execute, params Predicate<object>[] canExecute) : base(execute, canExecute)
        {
        }

        public override event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
