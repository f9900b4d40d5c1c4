/*
 * Defines a message dialog's button sets, image kinds and results.
 */
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.Views
{
    public enum MessageDialogButtons
    {
        Ok,
        OkCancel,
        Custom
    };

    public enum MessageDialogImage
    {
        None,
        Information,
        Warning,
        Error,
        Success
    };

    public enum MessageDialogResult
    {
        None,
        Ok,
        Cancel,
        /// <summary>
        /// Button1 and Button2 alias Ok (1) and Cancel (2), so they compare equal to those members.
        /// </summary>
        Button1 = Ok,
        Button2 = Cancel,
    };
}
