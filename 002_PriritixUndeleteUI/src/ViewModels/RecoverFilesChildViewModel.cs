namespace Priritix.Undelete.UI.ViewModels
{
    using System.ComponentModel.Composition;
    using Priritix.Undelete.UI.Contracts.ViewModels;
    using System.Windows;
    using Framework;
    using Priritix.Undelete.UI.Properties;
    using Priritix.Undelete.UI.Controls;
    using Priritix.Undelete.DriverInterface;

    /// <summary>
    /// Child screen of the scheduler for recovering files; it adds nothing beyond the parent screen
    /// it is built with.
    /// </summary>
    public class RecoverFilesChildViewModel : ChildScreen
    {
        public RecoverFilesChildViewModel(IScreen parent)
            : base(parent)
        {
        }
    }
}
