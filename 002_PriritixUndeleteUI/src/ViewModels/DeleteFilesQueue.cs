/*
 * Deletes files from the recovery bin in fixed-size batches, with one request out at a time.
 * Delete fills a queue, and DeleteNextBatch moves up to a batch's worth into the in-progress list
 * and sends them in a single PerformRequestList call. Responses arrive through the request
 * manager's OnUpdatedData, are handled on the UI thread and are matched to in-progress files. Once
 * a batch is used up the next one is sent. After the last batch the parent screen is told the
 * operation for the stored source is complete. A non-null _filesInProgress marks a batch as
 * outstanding; Cancel clears the queue and nulls that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.ViewModels
{
    public class DeleteFilesQueue
    {
        #region Private Fields

        private readonly UndeleteManager _undeleteManager;
        private readonly RequestDeleteFileFromRecoveryBin _requestDeleteManager;
        private Queue<DeletedFileViewModel> _queue;
        private List<DeletedFileViewModel> _filesInProgress;
        private IRestoreFileScreen _parent;
        /// <summary>
        /// Taken from AppConstants.DELETE_QUEUE_BATCH_SIZE; it caps how many files go into one
        /// request.
        /// </summary>
        private int _numFilesInBatch;
        /// <summary>
        /// Source passed to Delete, handed back to the parent on completion.
        /// </summary>
        private string _source;
        public event Action<DeletedFileViewModel> FileDeleted;

        #endregion Private Fields

        #region Public Properties

        public bool IsDeletingFiles
        {
            get
            {
                // True while files wait in the queue or a batch list exists, even an empty one;
                // the list is nulled only on completion or in Cancel.
                if ((_queue != null && _queue.Count > 0) ||
                    (_filesInProgress != null))
                {
                    return true;
                }
                return false;
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public DeleteFilesQueue(IRestoreFileScreen parent, RequestDeleteFileFromRecoveryBin requestMgr = null)
        {
            _numFilesInBatch = AppConstants.DELETE_QUEUE_BATCH_SIZE;
            _parent = parent;
            _undeleteManager = UndeleteManager.GetInstance();
            // Uses the manager UndeleteManager provides unless one is passed in, then subscribes
            // to its updates.
            _requestDeleteManager = requestMgr == null ? _undeleteManager.RequestDeleteFileFromRecoveryBinManager : requestMgr;
            _requestDeleteManager.OnUpdatedData += RequestDeleteManagerOnOnUpdatedData;
        }

        #endregion Public Constructors

        #region Public Methods

        public void Cancel()
        {
            if (_queue != null)
            {
                _queue.Clear();
            }
            // Nulling the list makes the update handler ignore late responses from the cancelled
            // request.
            _filesInProgress = null;
            // A request is cancelled only if one is still running.
            if (_requestDeleteManager.IsRequestInProgress)
            {
                _requestDeleteManager.CancelRequest(false);
            }

            _parent.NotifyAllPropertiesChange();
        }

        #endregion Public Methods

        #region Private Methods

        private DeletedFileViewModel GetFileThatWasDeleted(DeleteFromRecoveryBinOutput requestOutput)
        {
            DeletedFileViewModel fileWasDeleted = null;
            try
            {
                // A response is matched by file name and file state; with two such files in one
                // batch, Find returns the first and each response removes one. Any exception here
                // yields null, which the caller treats as a response for no file.
                fileWasDeleted = _filesInProgress.Find(file => file.Name == requestOutput.FileName && file.FileInfo.FileState == requestOutput.FileState);
            }
            catch
            {
            }
            return fileWasDeleted;
        }

        private void RequestDeleteManagerOnOnUpdatedData(object sender, UndeleteRequestResponseArgs args)
        {
            Execute.OnUIThread(() =>
            {
                if (_filesInProgress != null)
                {
                    // args.Data must be a DeleteFromRecoveryBinOutput, or the cast throws.
                    var requestOutput = (DeleteFromRecoveryBinOutput)args.Data;
                    var fileWasDeleted = GetFileThatWasDeleted(requestOutput);
                    if (fileWasDeleted == null) { return; }
                    // A file whose delete failed is still in the bin, so it stays in the list.
                    if (FileDeleted != null && args.ErrorCode == 0)
                    {
                        FileDeleted(fileWasDeleted);
                    }
                    // Failed or not, the file has been answered, so it leaves the batch.
                    _filesInProgress.Remove(fileWasDeleted);
                    _parent.NotifyAllPropertiesChange();
                    // Other responses for this batch are still outstanding.
                    if (_filesInProgress.Count > 0) { return; }
                }
                // No batch of this queue is out (it was cancelled or has completed), so a late
                // response, or one to another queue's request, is ignored.
                else { return; }

                // The batch is complete: send the next one, or finish below.
                if ((_queue != null) && _queue.Count > 0)
                {
                    DeleteNextBatch();
                    return;
                }
                // Nulling the list first makes IsDeletingFiles false before the parent refreshes
                // and is told of completion.
                _filesInProgress = null;
                _parent.NotifyAllPropertiesChange();
                _parent.OnRestoreOperationComplete(_source);
            });
        }

        #endregion Private Methods

        /// <summary>
        /// Replaces any earlier queue with the given files in order. An empty list sends nothing,
        /// and OnRestoreOperationComplete is then never called.
        /// </summary>
        public void Delete(string source, List<DeletedFileViewModel> files)
        {
            _source = source;
            _queue = new Queue<DeletedFileViewModel>();
            foreach (DeletedFileViewModel file in files)
            {
                _queue.Enqueue(file);
            }
            DeleteNextBatch();
        }

        public void DeleteNextBatch()
        {
            if ((_queue == null) || _queue.Count == 0) { return; }

            _filesInProgress = new List<DeletedFileViewModel>();
            // Takes the smaller of the queue count and the batch size; with a batch size of 10, 25
            // files go out as 10, 10 and 5.
            int toDelete = (_queue.Count < _numFilesInBatch) ? _queue.Count : _numFilesInBatch;
            for (int deleteCount = 0; deleteCount < toDelete; deleteCount++)
            {
                DeletedFileViewModel file = _queue.Dequeue();
                _filesInProgress.Add(file);
            }
            // The whole batch is sent with the computer name of its first file.
            string computerName = _filesInProgress[0].ComputerName;
            var files = new List<DeletedFileInfo>();
            foreach (DeletedFileViewModel deletedFileInProgress in _filesInProgress)
            {
                files.Add(deletedFileInProgress.FileInfo);
            }
            _requestDeleteManager.PerformRequestList(files, computerName);
        }
    }
}
