using System;

namespace Priritix.Undelete.UI.DataInterface
{
    #region Enums

    //Supported Filesystem object types
    public enum FileSystemObjectType
    {
        //Unknown object type
        Unknown = 0,
        /// <summary>
        /// The numbers are explicit, so existing values stay the same when new members are added;
        /// Unknown is 0 and is therefore what an unset field holds.
        /// </summary>
        Drive = 1,
        Folder = 2,
        File = 3,
        NetworkShare = 4,
        NetworkProvider = 5,
        Domain = 6,
        Computer = 7
    }

    #endregion

    #region EventHandler Delegates

    /// <summary>
    /// Handles updates pertaining to changes in computers on the network.
    /// </summary>
    /// <param name="sender">The object initiating the call.</param>
    /// <param name="e">An EventArgs object representing the data in this event.</param>
    public delegate void ChangeComputerHandler(object sender, EventArgs e);

    /// <summary>
    /// Handles updates pertaining to responses received from Undelete.
    /// </summary>
    /// <param name="sender">The object initiating the call.</param>
    /// <param name="e">A UndeleteRequestResponseArgs object representing the data in this event.</param>
    public delegate void UpdateEventHandler(object sender, UndeleteRequestResponseArgs e);

    /// <summary>
    /// Handles updates pertaining to connection attempts to the remote Undelete server.
    /// </summary>
    /// <param name="sender">The object initiating the call.</param>
    /// <param name="e">A RemoteConnectArgs object representing the data in this event.</param>
    public delegate void InitialConnectionHandler(object sender, RemoteConnectArgs e);

    #endregion

    /// <summary>
    /// Values are implicit, Success is 0 through TrialExpired at 5, so inserting a member shifts every
    /// value after it.
    /// </summary>
    public enum ConnectionResult
    {
        Success,
        AccessDenied,
        BadLicense,
        BadLogin,
        Failure,
        TrialExpired
    }
}
