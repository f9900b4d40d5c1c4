/*
 * Lists the time filter choices: none, the last 24 hours, or the past week.
 */
using System.Windows;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;

namespace Priritix.Undelete.UI.ViewModels
{
    public enum TimeFilterValue
    {
        None,
        Last24Hours,
        PastWeek
    }
}
