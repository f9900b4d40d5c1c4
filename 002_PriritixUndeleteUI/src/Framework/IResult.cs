using System;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// Callers subscribe to Completed before calling Execute, since completion is reported through
    /// the event.
    /// </summary>
    public interface IResult
    {
        /// <summary>
        /// Executes the result using the specified context.
        /// </summary>
        void Execute();

        /// <summary>
        /// Raised when the result has completed executing.
        /// </summary>
        event EventHandler Completed;
    }
}
