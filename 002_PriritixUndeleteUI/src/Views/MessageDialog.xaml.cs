using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Priritix.Logging;
using Priritix.Undelete.UI.Utils;
using System.Windows.Controls;
using Priritix.Undelete.UI.Properties;

namespace Priritix.Undelete.UI.Views
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog
    {
        #region Private Fields

        /// <summary>
        /// This field holds the image kind so the copy handler can name it in the clipboard text.
        /// </summary>
        private MessageDialogImage _imageShown;

        #endregion

        #region Public Static

        /// <summary>
        /// The default title for the message dialog window.
        /// </summary>
        public static string DefaultTitle = Strings.ProductName;

        #endregion

        #region Constructor

        public MessageDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows the message dialog.
        /// </summary>
        /// <param name="heading">The heading text.</param>
        /// <param name="message">The message text.</param>
        /// <param name="details">The details text.</param>
        /// <param name="image">The image.</param>
        /// <param name="buttons">The buttons shown.</param>
        /// <param name="button1Text">The first button text.</param>
        /// <param name="button2Text">The second button text (if shown).</param>
        /// <param name="topMost">True if this window should stay at the top of the desktop always.</param>
        /// <returns>MessageDialogResult</returns>
        public static MessageDialogResult ShowDialog(
            string heading,
            string message,
            string details = null,
            MessageDialogImage image = MessageDialogImage.None,
            MessageDialogButtons buttons = MessageDialogButtons.Ok,
            string button1Text = null,
            string button2Text = null,
            bool topMost = false)
        {
            // assume main window as owner
            Window owner = Application.Current.MainWindow != null && Application.Current.MainWindow.Visibility == Visibility.Visible
                               ? Application.Current.MainWindow
                               : null;

            // The owner is used only while the main window is visible; a hidden or absent main
            // window gives a null owner, so the dialog opens without one and CenterOwner has
            // nothing to center on.
            return ShowDialog(owner, heading, message, details, image, buttons, button1Text, button2Text, topMost);
        }

        /// <summary>
        /// Shows the message dialog, with a specific parent window.
        /// </summary>
        /// <param name="owner">The owning window.</param>
        /// <param name="heading">The heading text.</param>
        /// <param name="message">The message text.</param>
        /// <param name="details">The details text.</param>
        /// <param name="image">The image.</param>
        /// <param name="buttons">The buttons shown.</param>
        /// <param name="button1Text">The first button text.</param>
        /// <param name="button2Text">The second button text (if shown).</param>
        /// <param name="topMost">True if this window should stay at the top of the desktop always.</param>
        /// <returns>MessageDialogResult</returns>
        public static MessageDialogResult ShowDialog(
            Window owner,
            string heading,
            string message,
            string details = null,
            MessageDialogImage image = MessageDialogImage.None,
            MessageDialogButtons buttons = MessageDialogButtons.Ok,
            string button1Text = null,
            string button2Text = null,
            bool topMost = false)
        {
            // create dialog
            var messageDialog = new MessageDialog();
            messageDialog.Topmost = topMost;
            messageDialog.Title = DefaultTitle;
            // With no owner, the dialog is not tied to any window for centering or stacking.
            messageDialog.Owner = owner;

            // set texts
            messageDialog._imageShown = image;
            messageDialog.HeadingTextBlock.Text = heading;
            messageDialog.MessageTextBlock.Text = message;
            // Null details become an empty string, so the copy handler leaves the details out of
            // the clipboard text.
            messageDialog.DetailsTextBlock.Text = details ?? string.Empty;

            // set specific image
            messageDialog.DetailsExpander.Visibility = details != null ? Visibility.Visible : Visibility.Collapsed;
            // At most one of the four images is visible; None hides all of them.
            messageDialog.ErrorImage.Visibility = image == MessageDialogImage.Error
                                                      ? Visibility.Visible
                                                      : Visibility.Collapsed;
            messageDialog.WarningImage.Visibility = image == MessageDialogImage.Warning
                                                        ? Visibility.Visible
                                                        : Visibility.Collapsed;
            messageDialog.InfoImage.Visibility = image == MessageDialogImage.Information
                                                     ? Visibility.Visible
                                                     : Visibility.Collapsed;
            messageDialog.SuccessImage.Visibility = image == MessageDialogImage.Success
                                                        ? Visibility.Visible
                                                        : Visibility.Collapsed;

            // set buttons
            messageDialog.Button2.Visibility = buttons == MessageDialogButtons.OkCancel
                                                   ? Visibility.Visible
                                                   : Visibility.Collapsed;

            // calculate window size based on length of details text
            if (string.IsNullOrEmpty(details) == false)
            {
                // auto-calculate width
                var textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap, Text = details};
                if (messageDialog.DetailsTextBlock.Style != null)
                {
                    // The copied style makes the measurement use the same font settings as the
                    // visible details block.
                    textBlock.Style = messageDialog.DetailsTextBlock.Style;
                }
                // The details are measured on one unbounded line, so the desired width is the
                // width of the longest line of the details text.
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var textSize = textBlock.DesiredSize;
                // Width never shrinks below the XAML width of 450 and never grows past 1000,
                // whatever the details length. For example, details measured at 620 wide give a
                // width of 620, and details measured at 1400 give 1000.
                messageDialog.Width = Math.Min(Math.Max(messageDialog.Width, textSize.Width), 1000);
            }

            // set button texts
            if (string.IsNullOrEmpty(button1Text) == false)
            {
                // A null or empty button text keeps the XAML caption, OK or Cancel.
                messageDialog.Button1.Content = button1Text;
            }
            if (string.IsNullOrEmpty(button2Text) == false)
            {
                messageDialog.Button2.Content = button2Text;
            }

            // ShowDialog returns true only when DialogResult was set to true, which Button1 does.
            // Closing the window in any other way, including through the cancel button, counts as
            // Button2.
            try
            {
                // show dialog
                return messageDialog.ShowDialog() == true ? MessageDialogResult.Button1 : MessageDialogResult.Button2;
            }
            catch (Exception e)
            {
                // okay then, show log
                string logMessage =
                    string.Format(
                        "Unable to show message dialog.{0}    Original Exception: {1}{0}{2}{0}    Additional Exception: {3}",
                        Environment.NewLine, message, details, e);
                // If the dialog fails to open, the message and details are logged with the
                // exception so their text is kept.
                ErrorHandler.LogException(e, logMessage);
                // On failure the caller gets Ok, not the Button1 or Button2 result that a shown
                // dialog would return.
                return MessageDialogResult.Ok;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Drags the on mouse down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void DragOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // check to make sure we're actually moving the window
            if (e.LeftButton == MouseButtonState.Pressed && System.Windows.Forms.SystemInformation.MouseButtonsSwapped == false ||
                (e.RightButton == MouseButtonState.Pressed && System.Windows.Forms.SystemInformation.MouseButtonsSwapped))
            {
                // move window
                DragMove();
            }
        }

        /// <summary>
        /// Called when [copy executed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void CopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // copy to memory
            var dialogText = new StringBuilder(1024);

            // append message information
            if (_imageShown != MessageDialogImage.None)
            {
                // The image kind leads the copied text as its enum name, for example "Warning",
                // and is left out when no image is shown.
                dialogText.AppendLine(_imageShown.ToString());
            }

            // The heading and the message are always copied, each on its own line, even when
            // empty.
            dialogText.AppendLine(HeadingTextBlock.Text).AppendLine(MessageTextBlock.Text);

            // detail message
            if (string.IsNullOrEmpty(DetailsTextBlock.Text) == false)
            {
                dialogText.AppendLine(DetailsTextBlock.Text);
            }

            // put to clipboard
            try
            {
                // Clipboard failures are only logged, so a failed copy never reaches the user.
                Clipboard.SetText(dialogText.ToString());
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, "Unable to copy message dialog text to clipboard.");
            }
        }

        /// <summary>
        /// Button 1 has been clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            // close
            DialogResult = true;
            // The window closes only after DialogResult is set, so ShowDialog reports Button1.
            Close();
        }

        /// <summary>
        /// Button 2 has been clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button2_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Mouses the left button down click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void MouseLeftButtonDownClick(object sender, MouseButtonEventArgs e)
        {
            // maximize window if double-clicked
            if (e.ClickCount >= 2)
            {
                // A double-click on the heading area switches between maximized and normal size.
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            }
        }


        #endregion
    }
}
