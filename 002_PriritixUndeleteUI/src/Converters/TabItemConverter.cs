using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Priritix.Undelete.UI.Converters
{
    /// <summary>
    /// Converts a category enum to the tab of Tab at the category's number and back, so a tab
    /// control's SelectedItem can be bound to a SelectedCategory property.
    /// </summary>
    public class TabItemConverter : IValueConverter
    {
        public TabControl Tab { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Tab == null || value == null)
                return null;

            int index = System.Convert.ToInt32(value);
            return index >= 0 && index < Tab.Items.Count ? Tab.Items[index] : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = Tab == null ? -1 : Tab.Items.IndexOf(value);
            return index < 0 ? Binding.DoNothing : Enum.ToObject(targetType, index);
        }
    }
}
