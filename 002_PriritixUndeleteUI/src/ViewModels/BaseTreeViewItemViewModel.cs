using System;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// A node of a tree view. A node that can expand starts with a single null child, so the tree
    /// shows it as expandable before its children are known. Expanding a lazy node loads its
    /// children the first time only; a node that does not load lazily reloads them on every
    /// expansion and keeps its children until the new listing replaces them.
    /// </summary>
    public abstract class BaseTreeViewItemViewModel : ViewModelBase, IComparable
    {
        private bool _isExpanded;
        private bool _isSelected;

        protected BaseTreeViewItemViewModel(BaseTreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            Parent = parent;
            Children = new RangeObservableCollection<BaseTreeViewItemViewModel>();
            if (lazyLoadChildren)
                Children.Add(null);
        }

        public BaseTreeViewItemViewModel Parent { get; private set; }

        public RangeObservableCollection<BaseTreeViewItemViewModel> Children { get; private set; }

        /// <summary>
        /// True while the node still holds only the placeholder child.
        /// </summary>
        public bool ChildrenNotLoaded
        {
            get { return Children.Count == 1 && Children[0] == null; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded)
                    return;
                _isExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);

                if (!_isExpanded)
                {
                    OnNodeCollapsed();
                    return;
                }

                OnNodeExpanded();
                if (!UseLazyLoad())
                {
                    LoadChildren();
                }
                else if (ChildrenNotLoaded)
                {
                    Children.Clear();
                    LoadChildren();
                }
            }
        }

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

        public virtual bool UseLazyLoad()
        {
            return true;
        }

        public virtual int CompareTo(object obj)
        {
            return 0;
        }

        protected virtual void LoadChildren()
        {
        }

        protected virtual void OnNodeExpanded()
        {
        }

        protected virtual void OnNodeCollapsed()
        {
        }
    }
}
