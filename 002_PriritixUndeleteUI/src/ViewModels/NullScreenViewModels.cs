using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Placeholder used when a screen has no child screen, so ChildScreen is never null.
    /// </summary>
    public class NullChildScreenViewModel : ChildScreen
    {
        public NullChildScreenViewModel(IScreen parent)
            : base(parent)
        {
        }
    }

    /// <summary>
    /// Parent screen for the placeholder child.
    /// </summary>
    public class NullDkScreenViewModel : DkScreen
    {
    }
}
