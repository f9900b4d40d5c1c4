/*
 * Names the state of the network share list: loading, normal, or no shares.
 */
using System.Net.NetworkInformation;
using System.Windows;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    public enum NetworkShareState
    {
        Loading,
        Normal,
        NoShares
    }
}
