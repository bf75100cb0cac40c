/*
 * ICommand adapters that run a stored delegate: one takes no parameter, and one casts the command
 * parameter to T. Whether the command may run is a settable flag rather than a computed check.
 * Flipping the flag raises CanExecuteChanged so bound controls query again.
 */
using System;
using System.Windows.Input;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Function Command Class that does not manage multi-threading
    /// </summary>
    public class FunctionCommand : ICommand
    {
        public Action Function;

        private bool _CanExecuteCommand = true;
        public bool CanExecuteCommand
        {
            get { return _CanExecuteCommand; }
            set {
                // The event is raised only on a real change, so setting the same value again sends
                // no notification. Handlers run synchronously on the setting thread.
                if (_CanExecuteCommand != value) {
                    _CanExecuteCommand = value;
                    if (CanExecuteChanged != null) {
                        CanExecuteChanged(this, new EventArgs());
                    }            
                }        
            }
        }

        public FunctionCommand(Action action)
        {
            Function = action;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The parameter is ignored; only the flag matters.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return CanExecuteCommand;
        }

        public void Execute(object parameter)
        {
            Function();
        }
    }

    public class FunctionCommand<T> : ICommand
    {
        public Action<T> Function;

        private bool _CanExecuteCommand = true;
        public bool CanExecuteCommand
        {
            get { return _CanExecuteCommand; }
            set {
                if (_CanExecuteCommand != value)
                {
                    _CanExecuteCommand = value;
                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, new EventArgs());
                    }
                }
            }
        }

        public FunctionCommand(Action<T> action)
        {
            Function = action;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return CanExecuteCommand;
        }

        public void Execute(object parameter)
        {
            // A parameter of another type throws InvalidCastException, and null throws when T is a
            // value type.
            Function((T)parameter);
        }
    }
}
