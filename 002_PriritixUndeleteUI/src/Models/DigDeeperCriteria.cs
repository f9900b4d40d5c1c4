/*
 * Holds one settable text property and no behavior.
 */
namespace Priritix.Undelete.UI.Models
{
    public class DigDeeperCriteria
    {
        public string DummyText { get; set; }
    }
}
