using System.Collections.Generic;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// One reply of a deleted-files search, queued until the screen's timer moves its files into
    /// the list.
    /// </summary>
    public class DeletedFilesQueueItem
    {
        public uint OpId;
        public bool HasNewContent;
        public bool LastCall;
        public List<DeletedFileViewModel> DeletedFiles;
    }
}
