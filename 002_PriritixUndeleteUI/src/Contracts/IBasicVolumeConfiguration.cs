namespace Priritix.Undelete.UI.Contracts
{
    public interface IBasicVolumeConfiguration
    {
        /// <summary>
        /// Used for the UI to navigate to a specific tab index when the volume configuration screen is shown
        /// </summary>
        int ActiveTabIndex { get; set; }
    }
}
