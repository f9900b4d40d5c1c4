using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Priritix.Undelete.UI.Framework
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for a property named by a lambda, e.g.
    /// NotifyOfPropertyChange(() => IsBusy), or for all properties at once.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        /// <summary>
        /// An empty property name tells bindings that every property may have changed.
        /// </summary>
        public void NotifyAllPropertiesChange()
        {
            RaisePropertyChanged(string.Empty);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
