/*
 * Restores selected deleted files through a request manager, sending them in batches and moving on
 * when responses arrive on the UI thread. Restore builds a queue, and RestoreNextBatch dequeues up
 * to the batch size and sends one single or list request. The response handler records an error
 * code and message per item. When a batch settles it sends the next one or finishes with
 * DoRestoreQueueComplete, which shows a result dialog and informs the parent screen. The base
 * handler settles a batch on the response marked LastCall and records it on the first in-progress
 * item. RestoreFilesQueue instead matches each response to a file by name and file state and waits
 * for every file in the batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataInterface=Priritix.Undelete.UI.DataInterface;
using Framework=Priritix.Undelete.UI.Framework;
using System.Diagnostics;
using Priritix.Undelete.UI.Utils;

namespace Priritix.Undelete.UI.ViewModels
{
    /// <summary>
    /// Restores deleted files in batches of _numFilesInBatch. Each batch waits for its responses
    /// before the next one is sent. _filesProcessed gathers every dequeued item across all batches
    /// for the final report and is cleared once the run completes or, in RestoreFilesQueue, is
    /// cancelled.
    /// </summary>
    public class RestoreFilesQueueBase<T, O> where T : class
    {

        /// <summary>
        /// ErrorCode starts at -1, so an item that never gets a response counts as failed (nonzero)
        /// in the totals and the report.
        /// </summary>
        protected class RestoreFileQueueItem
        {
            public readonly string Target;
            public readonly DeletedFileViewModel DeletedFile;
            public int ErrorCode;
            public string ErrorMessage;

            public RestoreFileQueueItem(string target, DeletedFileViewModel file)
            {
                this.Target = target;
                this.DeletedFile = file;
                this.ErrorCode = -1;
                this.ErrorMessage = "";
            }
        }

        /// <summary>
        /// An original location of this value marks a file that Restore skips, because it has no
        /// target.
        /// </summary>
        private const string UKNOWN_ORIGINAL_LOC = "---";        

        protected readonly IRestoreFileScreen _parent;
        private readonly DataInterface.UndeleteManager _undeleteMgr;
        protected readonly DataInterface.UndeleteRequestBase<DataInterface.RestoreFileParameters, O> _requestRestoreMgr;

        /// <summary>
        /// Stays null until the first Restore that finds at least one restorable file.
        /// </summary>
        protected Queue<RestoreFileQueueItem> _queue;
        protected readonly List<RestoreFileQueueItem> _filesProcessed;
        /// <summary>
        /// Null whenever no batch is outstanding, which is what IsRestoringFiles checks.
        /// </summary>
        protected List<RestoreFileQueueItem> _filesInProgress;
        private bool _openAfterRestore;
        private int _numFilesInBatch;
        private string _source;

        /// <summary>
        /// True while files are still queued or a batch is waiting for responses.
        /// </summary>
        public bool IsRestoringFiles { get { return ((_queue != null && _queue.Count > 0) || (_filesInProgress != null)); } }

        public virtual void CancelAux()
        { }

        //Cancellation is rarely needed as restore is so quick - used for the image push operation
        public void Cancel()
        {
            // Drops the files not yet sent. Handling the batch already sent is left to CancelAux,
            // which does nothing in the base class.
            _queue.Clear();
            this.CancelAux();
        }

        public RestoreFilesQueueBase(IRestoreFileScreen parent, DataInterface.UndeleteRequestBase<DataInterface.RestoreFileParameters, O> request, int numFilesInBatch)
        {
            _numFilesInBatch = numFilesInBatch;
            _parent = parent;
            _undeleteMgr = DataInterface.UndeleteManager.GetInstance();
            _filesProcessed=new List<RestoreFileQueueItem>();
            _requestRestoreMgr = request;
            _requestRestoreMgr.OnUpdatedData += this.HandleRestoredFileResponse;
        }

        /// <summary>
        /// The target is dest when it is not empty, otherwise the file's original location. If no
        /// file has a usable target, nothing starts and the parent is not notified.
        /// </summary>
        public void Restore(string source, List<DeletedFileViewModel> files, bool openAfter, string dest = "")
        {
            _source = source;
            _openAfterRestore = openAfter;
            Queue<RestoreFileQueueItem> files2Restore = new Queue<RestoreFileQueueItem>();
            foreach (DeletedFileViewModel file in files)
            {
                string target = (dest != "") ? dest : file.OriginalLocation;
                if (target != UKNOWN_ORIGINAL_LOC) // can't restore if not able to determine original location
                    files2Restore.Enqueue(new RestoreFileQueueItem(target, file));
            }
            if (files2Restore.Count > 0)
            {
                _queue = files2Restore;
                RestoreNextBatch();
                _parent.NotifyAllPropertiesChange();
            }
        }

        protected void RestoreNextBatch()
        {
            if (_queue == null || _queue.Count == 0) return;

            _filesInProgress = new List<RestoreFileQueueItem>();
            // Takes the smaller of the queue length and the batch size: with 7 queued and batches
            // of 5, the batches hold 5 and then 2.
            int count = (_queue.Count < _numFilesInBatch) ? _queue.Count : _numFilesInBatch;
            for (int i = 0; i < count; ++i)
            {
                RestoreFileQueueItem next = _queue.Dequeue();
                _filesInProgress.Add(next);
                // Each item goes into two lists: the in-progress list, where responses are
                // matched, and the processed list, which the final report reads.
                _filesProcessed.Add(next);
            }
            // The whole batch is sent to the computer of its first file.
            string computerName = _filesInProgress[0].DeletedFile.FileInfo.ComputerName;
            // A batch size of one uses a single request. Larger sizes always use a list request,
            // even when fewer files remain.
            if (_numFilesInBatch == 1)
            {
                string target = _filesInProgress[0].Target;
                DataInterface.DeletedFileInfo file = _filesInProgress[0].DeletedFile.FileInfo;
                var param = new DataInterface.RestoreFileParameters(target, file);
                _requestRestoreMgr.PerformRequest(param, computerName);
            }
            else
            {
                var param2Restore = new List<DataInterface.RestoreFileParameters>();
                foreach (RestoreFileQueueItem file2Restore in _filesInProgress)
                {
                    string target = file2Restore.Target;
                    DataInterface.DeletedFileInfo file = file2Restore.DeletedFile.FileInfo;
                    var param = new DataInterface.RestoreFileParameters(target, file);
                    param2Restore.Add(param);
                }

                _requestRestoreMgr.PerformRequestList(param2Restore, computerName);
            }
            _parent.RefreshRestoreControls();
        }

        private string GenerateReport()
        {
            StringBuilder sb = new StringBuilder(512);
            sb.AppendLine(Priritix.Undelete.UI.Properties.Strings.RestoreFiles_Files_that_could_not_be_restored_heading);
            // show the above list of failed but if more than 25 just say "there were x other unsuccessful restores"
            int errorsFound = 0;
            // Lists at most MAX_FILES_IN_RESTORE_REPORT failures and only counts the rest. With a
            // limit of 25 and 30 failures, 25 are listed and the extra line reports 5.
            int errorsListed = 0;
            foreach (var file in _filesProcessed)
            {
                if (file.ErrorCode != 0)
                {
                    if (errorsListed < AppConstants.MAX_FILES_IN_RESTORE_REPORT)
                    {
                        sb.Append('•').Append("  ").Append(file.DeletedFile.Name).Append("  ").AppendLine(string.Format(Properties.Strings.Common_Error_with_code, file.ErrorMessage));
                        ++errorsListed;
                    }
                    else
                        ++errorsFound;
                }
            }
            if (errorsFound > 0)
                sb.AppendLine("\n" + string.Format(Properties.Strings.DigDeeper_ExtraUnsucessfulRestores, errorsFound));
            return sb.ToString();
        }
        protected void DoOpenAfterRestore() // Picture Preview Open After Restore
        {
            // Opens the file only when asked to and when the first in-progress file belongs to the
            // local computer. The path is the normalized target folder joined with the file name.
            if (_openAfterRestore && _undeleteMgr.RemoteControlManager.IsLocalComputer(_filesInProgress[0].DeletedFile.ComputerName))
            {
                string fileName = Path.Combine(FileNameHelper.NormalizePathName(_filesInProgress[0].Target), _filesInProgress[0].DeletedFile.Name);
                try
                {
                    // A missing file takes the same path as a failed launch, so the user sees one
                    // "unable to open" message either way.
                    if (!File.Exists(fileName)) throw new Exception();
                    Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                }
                catch (Exception)
                {
                    UI.Views.MessageDialog.ShowDialog(UI.Views.MessageDialog.DefaultTitle,
                                                    string.Format(Properties.Strings.DeletedFiles_UnableToOpen,
                                                                  _filesInProgress[0].DeletedFile.Name));
                }
            }
        }
        protected void DoRestoreQueueComplete()
        {
            // Cleared first so that IsRestoringFiles is already false when the parent rereads its
            // properties.
            _filesInProgress = null;

            int numFilesProcessed = _filesProcessed.Count();
            int numFailedRestores = _filesProcessed.Count(f => f.ErrorCode != 0);

            // One success shows a single-file message, and several successes show the count. One
            // failure shows its name and error. With several files and any failure, the body is
            // replaced below: 10 processed with 3 failed shows 7 restored and 3 not restored, with
            // the report as details.
            string body = (numFailedRestores == 0 && numFilesProcessed == 1) ? Properties.Strings.RestoreFiles_File_was_successfully_restored :
                (numFailedRestores == 0 && numFilesProcessed > 1) ? string.Format(Priritix.Undelete.UI.Properties.Strings.RestoreFiles_files_were_successfully_restored, numFilesProcessed) :
                (numFilesProcessed == 1) ? string.Format(Priritix.Undelete.UI.Properties.Strings.RestoreFiles_Unable_to_restore_file_with_error, _filesProcessed[0].DeletedFile.Name, _filesProcessed[0].ErrorMessage) : string.Empty;
            string details = null;
            if (numFilesProcessed > 1 && numFailedRestores > 0)
            {
                body = string.Format(Properties.Strings.RestoreFiles_Number_of_files_successfully_restored, (numFilesProcessed - numFailedRestores)) + Environment.NewLine + string.Format(Properties.Strings.RestoreFiles_Number_of_files_that_could_not_be_restored, numFailedRestores);
                details = GenerateReport();
            }
            _parent.NotifyAllPropertiesChange();
            // Cleared after the report is built and before the dialog, so the next run starts with
            // an empty report.
            _filesProcessed.Clear();
            _parent.OnRestoreOperationComplete(_source);
            UI.Views.MessageDialog.ShowDialog(Properties.Strings.Common_RestoreFiles, body, details, (numFailedRestores == 0) ? UI.Views.MessageDialogImage.Success : UI.Views.MessageDialogImage.Warning);

        }

        public virtual void HandleRestoredFileResponse(object sender, DataInterface.UndeleteRequestResponseArgs updateArgs)
        {
            //update --should acquire the lock here, we ended up not needing this code since requests are serial
            Framework.Execute.OnUIThread(() =>
            {
                // Only the response marked LastCall settles the batch. Earlier responses are
                // ignored.
                if (!updateArgs.LastCall) return;
                
                // The result goes to the first in-progress item, which matches how this handler is
                // used with one file per batch.
                _filesInProgress[0].ErrorCode = updateArgs.ErrorCode;
                _filesInProgress[0].ErrorMessage = updateArgs.ErrorMessage;
                if (updateArgs.ErrorCode == 0)
                {
                    DoOpenAfterRestore();
                    // A file recovered from free space stays in the deleted-files list after a
                    // successful restore.
                    if (_filesInProgress != null && !_filesInProgress[0].DeletedFile.IsFromFreeSpace)
                        _parent.RemoveItemFromDeletedFiles(_filesInProgress[0].DeletedFile);
                }
                // Sends the next batch, or finishes and reports when the queue is empty.
                if (_queue.Count > 0)
                    RestoreNextBatch();
                else
                    DoRestoreQueueComplete();
            });
        }
    }//end class

    public class RestoreFilesQueue : RestoreFilesQueueBase<DataInterface.FilterInfo, DataInterface.RestoreFileOutput>
    {
        /// <summary>
        /// Uses the restore manager from the UndeleteManager singleton.
        /// </summary>
        public RestoreFilesQueue(IRestoreFileScreen vm, int numFilesInBatch)
            : base(vm, DataInterface.UndeleteManager.GetInstance().RequestRestoreFilesManager, numFilesInBatch)
        { }

        public RestoreFilesQueue(IRestoreFileScreen vm, DataInterface.RequestRestoreFiles request, int numFilesInBatch)
            : base(vm, request, numFilesInBatch)
        { }

        public override void CancelAux()
        {
            _filesInProgress = null;
            // The cancelled run never completes, so its items are dropped here rather than counted
            // as failures by the next run's report.
            _filesProcessed.Clear();
            if (_requestRestoreMgr.IsRequestInProgress) _requestRestoreMgr.CancelRequest();
            _parent.NotifyAllPropertiesChange();
        }

        /// <summary>
        /// Returns the first in-progress file with the same name and file state, or null. Any
        /// exception is swallowed, so after CancelAux has set the in-progress list to null, Find
        /// fails and null is returned.
        /// </summary>
        private RestoreFileQueueItem GetFileThatWasRestored(DataInterface.RestoreFileOutput requestOutput)
        {
            RestoreFileQueueItem file = null;
            try
            {
                file = _filesInProgress.Find(file1 => file1.DeletedFile.Name == requestOutput.FileName && file1.DeletedFile.FileInfo.FileState == requestOutput.FileState);
            }
            catch
            {
            }
            return file;
        }
        public override void HandleRestoredFileResponse(object sender, DataInterface.UndeleteRequestResponseArgs updateArgs)
        {
            //update --should acquire the lock here, we ended up not needing this code since requests are serial
            Framework.Execute.OnUIThread(() =>
            {
                // A response without restore output leaves the batch unchanged.
                DataInterface.RestoreFileOutput output = (DataInterface.RestoreFileOutput)updateArgs.Data;
                if (output == null) return;

                RestoreFileQueueItem file = GetFileThatWasRestored(output);
                // A response that matches no in-progress file, for example one that arrives after
                // cancellation, is ignored.
                if (file == null) return;

                file.ErrorCode = updateArgs.ErrorCode;
                file.ErrorMessage = updateArgs.ErrorMessage;
                // Only a restored file is opened and removed from the list; a failed one stays so
                // that it can be restored again. Open after restore needs a single selected file,
                // so the batch's first file is the one that just returned.
                if (updateArgs.ErrorCode == 0)
                {
                    DoOpenAfterRestore();
                    _parent.RemoveItemFromDeletedFiles(file.DeletedFile);
                }
                // The file leaves the in-progress list but stays in _filesProcessed for the final
                // totals.
                _filesInProgress.Remove(file);
                _parent.RefreshRestoreControls();
                // The batch is not finished until every one of its files has had a matching
                // response.
                if (_filesInProgress.Count > 0) return;
                if (_queue.Count > 0)
                    RestoreNextBatch();
                else
                    DoRestoreQueueComplete();
            });
        }
    }

    public class RestoreFromFreeSpaceQueue : RestoreFilesQueueBase<DataInterface.FreeSpaceFilter, object>
    {
        /// <summary>
        /// A batch size of one keeps the base handler's first-item bookkeeping in line with the
        /// single file in flight.
        /// </summary>
        public RestoreFromFreeSpaceQueue(DigDeeperResultsViewModel vm)
            : base(vm, DataInterface.UndeleteManager.GetInstance().RequestRestoreFromFreeSpaceManager, 1)
        { }
    }
}
