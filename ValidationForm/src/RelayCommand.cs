using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ValidationForm
{
    /// <summary>
    /// Command that runs the given action; without a canExecute it can always run. CanExecute is
    /// asked again whenever WPF suggests a requery (CommandManager.InvalidateRequerySuggested).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    public static class StringSequenceExtensions
    {
        /// <summary>
        /// Joins the strings with the separator; an empty sequence gives "".
        /// </summary>
        public static string JoinToString(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }
    }
}
