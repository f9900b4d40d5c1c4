namespace Priritix.Undelete.UI.DataInterface
{
    /// <summary>
    /// Task <c>request</c> class for obtaining a list of deleted files based on the param <see cref="FilterInfo"/>.
    /// </summary>
    public class RequestDeletedFilesConcurrently : ConcurrentRequestBase<string, FilterInfo, DeletedFileInfo>
    {
        /// <summary>
        /// Keeps one deleted-file search per string key, so searches can run side by side.
        /// </summary>
        public RequestDeletedFilesConcurrently(UndeleteManager mgr) : base(mgr)
        {
        }
        public override UndeleteRequestBase<FilterInfo, DeletedFileInfo> CreateNewRequest(string key)
        {
            // Each key gets its own request, so its computer name and folder stay separate from
            // the others.
            return new RequestDeletedFiles(_undeleteMgr, key);
        }
    }
}
