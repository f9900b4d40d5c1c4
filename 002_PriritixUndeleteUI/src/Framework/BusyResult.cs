using System;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// An IResult that marks the shell busy or not busy.
    /// </summary>
    public class BusyResult : IResult
    {
        private readonly bool _isBusy;

        public BusyResult(bool isBusy)
        {
            _isBusy = isBusy;
        }

        public event EventHandler Completed = (sender, e) => { };

        public void Execute()
        {
            Container.Get<IShell>().IsBusy = _isBusy;
            Completed(this, EventArgs.Empty);
        }
    }
}
