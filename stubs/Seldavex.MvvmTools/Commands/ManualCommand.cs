// Stand-in for the maker's MVVM toolkit (Seldavex.MvvmTools): a command that runs an action.
using System;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Commands
{
    public class ManualCommand : ICommand
    {
        private readonly Action m_execute;

        public ManualCommand(Action execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => m_execute();
    }

    public class GenericManualCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;

        public GenericManualCommand(Action<T> execute)
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => m_execute((T)parameter);
    }
}
