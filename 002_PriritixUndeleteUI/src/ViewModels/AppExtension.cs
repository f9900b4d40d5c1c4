/*
 * A selectable file-extension entry that raises a change notification only when IsSelected
 * actually changes.
 */
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    public class AppExtension : ViewModelBase
    {
        private bool _isSelected;
        
        public string Extension { get; set; }

        public string Name { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public override string ToString()
        {
            // Extension is stored without its dot, so Name "Text" and Extension "txt" display as
            // "Text (.txt)".
            return string.Format("{0} (.{1})", Name, Extension);
        }

    }
}
