namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// Task <c>request</c> class for obtaining a list of deleted files deleted from free space based on the param <see cref="FreeSpaceFilter"/>.
    /// </summary>
    public class RequestDeletedFilesFromFreeSpaceConcurrently : ConcurrentRequestBase<string, FreeSpaceFilter, DeletedFileInfo>
    {
        /// <summary>
        /// Keeps one free-space scan per string key, so scans can run side by side.
        /// </summary>
        public RequestDeletedFilesFromFreeSpaceConcurrently(UndeleteManager mgr) : base(mgr)
        {
        }
        public override UndeleteRequestBase<FreeSpaceFilter, DeletedFileInfo> CreateNewRequest(string key)
        {
            // Each key gets its own request, so each scan keeps its own computer name.
            return new RequestDeletedFilesFromFreeSpace(_undeleteMgr, key);
        }
    }
}
