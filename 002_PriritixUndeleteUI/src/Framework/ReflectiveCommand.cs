using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using Priritix.Logging;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// ICommand that calls a parameterless method on a model through reflection. The command
    /// parameter is ignored.
    /// </summary>
    public class ReflectiveCommand : ICommand
    {
        #region Private Members
        private readonly PropertyInfo _canExecute;
        private readonly MethodInfo _execute;
        private readonly object _model;
        #endregion

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event EventHandler CanExecuteChanged = (sender, e) => { };

        #region Construction
        /// <summary>
        /// Construction that can take model, method to execute and a property that 
        /// specifies if command can execute
        /// </summary>
        /// <param name="model">model</param>
        /// <param name="execute">method</param>
        /// <param name="canExecute">canxecute property</param>
        public ReflectiveCommand(object model, MethodInfo execute, PropertyInfo canExecute)
        {
            _model = model;
            _execute = execute;
            _canExecute = canExecute;

            var inpc = _model as INotifyPropertyChanged;
            if (inpc != null && _canExecute != null)
            {
                // CanExecute is re-queried only when the model reports a change to the property
                // named by canExecute.
                inpc.PropertyChanged += (s, e) =>
                                            {
                                                if (e.PropertyName == _canExecute.Name)
                                                    CanExecuteChanged.Invoke(this, EventArgs.Empty);
                                            };
            }
        }
        #endregion

        #region ICommand Members
        public bool CanExecute(object parameter)
        {
            // With no canExecute property the command is always enabled. The property must return
            // bool.
            return (_canExecute == null || (bool)_canExecute.GetValue(_model, null));
        }

        public void Execute(object parameter)
        {
            LogHelper.Log(LogLevel.DEBUG_0, String.Format(">>> Executing command: {0}", _execute));

            // The method is invoked with no arguments, so it must take none.
            var result = _execute.Invoke(_model, null);

            // Void methods return null, and nothing further happens.
            if (result != null)
            {
                HandleReturnValue(result);
            }
        }
        #endregion

        private static void HandleReturnValue(object returnValue)
        {
            // A single result is wrapped in an array so it runs through the same enumerator. Any
            // other return value is ignored.
            if (returnValue is IResult)
                returnValue = new[] { returnValue as IResult };

            if (returnValue is IEnumerable<IResult>)
                new ResultEnumerator(returnValue as IEnumerable<IResult>).Enumerate();
        }
    }

    /// <summary>
    /// Runs results one after another. Each starts only when the previous one raises Completed, so
    /// a result that never completes stops the rest.
    /// </summary>
    public class ResultEnumerator
    {
        private readonly IEnumerator<IResult> _enumerator;

        public ResultEnumerator(IEnumerable<IResult> children)
        {
            _enumerator = children.GetEnumerator();
        }

        public void Enumerate()
        {
            // The null sender skips the unsubscribe step and starts the first result.
            ChildCompleted(null, EventArgs.Empty);
        }

        private void ChildCompleted(object sender, EventArgs args)
        {
            var result = sender as IResult;

            // Unsubscribing means a result that completes twice cannot advance the sequence again.
            if (result != null)
                result.Completed -= ChildCompleted;

            if (!_enumerator.MoveNext())
                return;

            var current = _enumerator.Current;
            // Subscribing before Execute catches results that complete synchronously.
            current.Completed += ChildCompleted;
            current.Execute();
        }
    }
}
