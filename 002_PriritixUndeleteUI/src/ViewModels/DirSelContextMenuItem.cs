/*
 * Lists the directory selection context menu actions for folders and network shares.
 */
using System;
using Priritix.Undelete.UI.DataInterface;
using System.Windows;
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    #region Enum Definitions
    /// <summary>
    /// Values are implicit, RecoverFolder 0 through ExcludeFolder 4, so reordering members changes
    /// them.
    /// </summary>
    public enum DirSelContextMenuItem
    {
        RecoverFolder,
        DeleteFolder,
        DisconnectShare,
        ReconnectShare,
        ExcludeFolder
    }
    #endregion
}
