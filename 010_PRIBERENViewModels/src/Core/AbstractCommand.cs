/*
 * Implements ICommand with one execute delegate and any number of predicates, all of which must
 * pass for CanExecute to be true. While the delegate runs, CanExecute reports false, so a query
 * made during execution sees the command as disabled. Subclasses supply the CanExecuteChanged
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace PRIBEREN.ViewModels.Core
{
    public abstract class AbstractCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly IList<Predicate<object>> _canExecutes;
        private bool _IsRunning;

        public abstract event EventHandler CanExecuteChanged;

        /// <summary>
        /// The null literal binds to the params array itself, so no predicates are stored and only
        /// the running flag can disable the command.
        /// </summary>
        public AbstractCommand(Action<object> execute) : this(execute, null)
        {
        }

        public AbstractCommand(Action<object> execute, params Predicate<object>[] canExecute)
        {
            this._execute = execute;
            if (canExecute != null)
                this._canExecutes = canExecute.ToList();
        }

        public bool CanExecute(object parameter)
        {
            if (_IsRunning)
                return false;
            if (_canExecutes == null || _canExecutes.Count == 0)
                return true;
            foreach (var predicate in _canExecutes)
            {
                if (!predicate(parameter))
                    return false;
            }
            return true;
        }

        public void Execute(object parameter)
        {
            try
            {
                _IsRunning = true;
                _execute?.Invoke(parameter);
            }
            finally
            {
                // Reset in finally so an exception thrown by the delegate does not leave
                // CanExecute returning false afterwards.
                _IsRunning = false;
            }
        }
    }
}
