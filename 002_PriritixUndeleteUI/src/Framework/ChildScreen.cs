namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// Marks the view model of the panel a screen shows below itself.
    /// </summary>
    public interface IChildScreen
    {
    }

    /// <summary>
    /// The panel a screen shows below itself. Its view shows the parent screen: ViewModelBinder
    /// joins the view to Parent.
    /// </summary>
    public class ChildScreen : ViewModelBase, IChildScreen
    {
        public ChildScreen(IScreen parent)
        {
            Parent = parent;
        }

        public IScreen Parent { get; private set; }
    }
}
