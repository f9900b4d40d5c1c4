/*
 * Presents an unsigned whole number as an editable text box with up and down buttons, and keeps
 * the text and the `Value` dependency property in step in both directions. Typed text is parsed
 * into `Value`, and button clicks step it by one. Every change of `Value` rewrites the text and
 * raises `PropertyChanged`.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Priritix.Undelete.UI.UserControls
{
    /// <summary>
    /// Interaction logic for NumericSpinEditControl.xaml.
    /// </summary>
    public partial class NumericSpinEditControl : INotifyPropertyChanged
    {
        public uint Value
        {
            get { return (uint)GetValue(ValueProperty); }
            set
            {
                // Assigning the value the control already holds does nothing, so the text is not
                // rewritten.
                if (value == Value)
                {
                    return;
                }

                SetValue(ValueProperty, value);
                ValueTextBox.Text = value.ToString("0");
            }
        }

        /// <summary>
        /// Binds two-way by default and pushes each change to the source at once. A binding writes
        /// through `SetValue` without passing the CLR setter, so `OnValueChanged` is what refreshes
        /// the text in that case.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(uint), typeof(NumericSpinEditControl),
                new FrameworkPropertyMetadata
                {
                    DefaultValue = (uint)0,
                    PropertyChangedCallback = OnValueChanged,
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericSpinEditControl)sender;

            // Without this line, a value set by a binding would never appear in the text box.
            control.ValueTextBox.Text = e.NewValue.ToString();

            if (control.PropertyChanged != null)
            {
                control.PropertyChanged(control, new PropertyChangedEventArgs("Value"));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public NumericSpinEditControl()
        {
            InitializeComponent();
        }

        private void UpButtonClick(object sender, RoutedEventArgs e)
        {
            Value += 1;
        }

        private void DownButtonClick(object sender, RoutedEventArgs e)
        {
            // The buttons never take the value below 1: at 2 a click gives 1, and at 1 it stays 1.
            // Typing "0" can still set zero.
            if (Value <= 1)
            {
                return;
            }

            Value -= 1;
        }

        /// <summary>
        /// Text that fails to parse as a `uint` is replaced by the current value. This covers empty
        /// text, letters, a minus sign, or a number above `uint.MaxValue`.
        /// </summary>
        private void ValueTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                Value = uint.Parse(ValueTextBox.Text);
            }
            catch (Exception)
            {
                ValueTextBox.Text = Value.ToString("0");
            }
        }
    }
}
