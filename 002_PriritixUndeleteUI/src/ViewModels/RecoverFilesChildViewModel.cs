/*
 * A child screen with no members of its own; its constructor only passes the parent IScreen to
 * ChildScreen.
 */
namespace Priritix.Undelete.UI.ViewModels
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using Framework;
    using Priritix.Undelete.UI.Properties;

    public class RecoverFilesChildViewModel : ChildScreen
    {
        public RecoverFilesChildViewModel(IScreen parent)
            : base(parent)
        {
        }
    }
}
