/*
 * Runs a screen that searches for deleted files and restores the ones the user selects.
 * StartDeletedFileSearch clears old results and hands the criteria to the request object; its data
 * callback builds batches of view models on the UI thread and puts them in a locked queue, and a
 * dispatcher timer, switched on and off by IsProcessingSearch, drains that queue into the bound
 * collection up to MAXIMUM_DELETED_FILES_COUNT. The search ends when a drained batch is marked as
 * the last call, when the cap is reached, when no batch has arrived within MaximumTimeWithoutData,
 * on cancel, or when the computer changes. The selection lives in _selectedDeletedFiles, is kept
 * in step with the collection, and is what the restore methods hand to the restore queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Threading;
using Priritix.Logging;
using Priritix.Undelete.UI.Contracts;
using Priritix.Undelete.UI.DataInterface;
using Priritix.Undelete.UI.Framework;
using Priritix.Undelete.UI.Properties;
using Priritix.Undelete.UI.Utils;
using Undelete.API;

namespace Priritix.Undelete.UI.ViewModels
{
   public abstract class DeletedFilesScreenViewModelBase<T, O> : DkScreen, IRestoreFileScreen where T : class
   {
      protected UndeleteManager _undeleteManager;
      /// <summary>
      /// Assigned by subclasses; IsIdle, IsNotRestoring, CanRestore and the restore methods all
      /// dereference it, so it must be set before any of them is used.
      /// </summary>
      protected RestoreFilesQueueBase<T, O> _restoreFilesQueue;
      protected RangeObservableCollection<DeletedFileViewModel> _deletedFiles;
      /// <summary>
      /// Request manager keyed by the string from GetKeyFromInput; its OnUpdatedData event is what
      /// feeds the batch queue.
      /// </summary>
      protected ConcurrentRequestBase<String, T, DeletedFileInfo> _requestDeletedFiles;

      /// <summary>
      /// Raised on the UI thread whenever the selection is reset: on the first batch, on clearing,
      /// and when the collection handler picks or drops a default.
      /// </summary>
      public event Action UpdateDeletedFilesSelection;
      private readonly DispatcherTimer _timer;
      /// <summary>
      /// Batches waiting for the timer. Both the data callback and the tick use it, so every
      /// Enqueue, Dequeue and Clear goes under _queueLock.
      /// </summary>
      private readonly Queue<DeletedFilesQueueItem> _deletedFilesQueue;
      /// <summary>
      /// The current selection; DeletedFile, the selection counts, CanRestore and the restore calls
      /// all read it, and the SelectedDeletedFiles setter refills it in place rather than replacing
      /// the list.
      /// </summary>
      protected readonly List<DeletedFileViewModel> _selectedDeletedFiles = new List<DeletedFileViewModel>();
      private readonly object _queueLock = new object();
      private readonly object _isProcessingLock = new object();
      /// <summary>
      /// Set only when a running request is actually cancelled and reset when a new search starts;
      /// while true, data callbacks are ignored.
      /// </summary>
      protected bool _isCancelling;
      /// <summary>
      /// Criteria of the latest search; null means there is nothing to cancel or redo, which
      /// CancelSearchOperation and RedoLastSearch check.
      /// </summary>
      protected T _lastSearchCriteria;
      protected string _searchId;
      protected SettingsManager _settingsManager;
      private bool _openAfterRestore;
      private readonly ProductData _productData;
      /// <summary>
      /// Reset when a search starts and each time a batch is queued; the tick cancels the search
      /// once the time since then exceeds MaximumTimeWithoutData.
      /// </summary>
      private DateTime _lastDataFeedTimeSinceStart;

      protected abstract bool IsIdleAux();
      public abstract void OnRestoreOperationComplete(string source);
      public abstract void OnStartDeletedFileSearch();
      public abstract void OnDeletedFileSearchComplete();
      public abstract void UpdateStatus();
      public abstract Boolean IsNetworkShareSelected();
      public abstract void HandleChangedComputer();
      public abstract void OnRestoreOperationStart();
      public abstract String GetRestoreOrDeleteSource();

      /// <summary>
      /// Wires up the data event, the computer-change event and the collection's own change event,
      /// and sets the timer interval without starting it; only the IsProcessingSearch setter turns
      /// the timer on.
      /// </summary>
      protected DeletedFilesScreenViewModelBase(ConcurrentRequestBase<String, T, DeletedFileInfo> requestDeletedManager)
      {
         _undeleteManager = UndeleteManager.GetInstance();
         _productData = (ProductData)Container.Get<IProductData>();
         _settingsManager = (SettingsManager)Container.Get<ISettingsManager>();
         _deletedFiles = new RangeObservableCollection<DeletedFileViewModel>();
         _deletedFiles.CollectionChanged += DeletedFilesOnCollectionChanged;
         _requestDeletedFiles = requestDeletedManager;
         _requestDeletedFiles.OnUpdatedData += UndeleteManager_OnUpdatedDeletedFiles;

         _undeleteManager.RemoteControlManager.OnChangeComputer += UndeleteManager_OnChangedComputer;

         _timer = new DispatcherTimer();
         _timer.Tick += TimerOnTick;
         _timer.Interval = new TimeSpan(0, 0, 0, 0, AppConstants.DELETED_FILES_UI_UPDATE_IN_MILLISECONDS);

         // 2000 is only the starting capacity; the queue grows past it.
         _deletedFilesQueue = new Queue<DeletedFilesQueueItem>(2000);
      }

      public String ComputerDisplayName
      {
         get
         {
            // Empty for every edition other than Enterprise; otherwise the connected-to text, with
            // a local marker appended when the current computer is the local one.
            ProductData pd = _undeleteManager.ProductData;
            if (pd == null || pd.UndeleteEdition != UndeleteEdition.Enterprise)
               return String.Empty;

            string cdn = " – " + String.Format(Strings.ConnectedTo, _undeleteManager.CurrentComputerName);
            if (_undeleteManager.RemoteControlManager.IsCurrentComputerLocal())
               cdn += " (" + Strings.Local + ")";

            return cdn;
         }
      }

      /// <summary>
      ///    NOTE: This is a watch dog timer to keep monitoring
      ///    the number of files that were found and pump them back up to the UI layer
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="eventArgs"></param>
      private void TimerOnTick(object sender, EventArgs eventArgs)
      {
         LogHelper.Log(LogLevel.Trace, String.Format(">> Deleted Files Timer Tick - File Count: {0,4}  Queue: {1,4}", _deletedFiles.Count, _deletedFilesQueue.Count));

         // Absolute reason to not process anymore if we've hit the limit
         if (_deletedFiles.Count >= AppConstants.MAXIMUM_DELETED_FILES_COUNT)
         {
            // Cancelling sets IsProcessingSearch false, which also stops this timer.
            CancelSearchOperation();
            return;
         }

         // Edge case: it's been too long since we've heard from the call - end the conversation
         if (DateTime.Now.Subtract(_lastDataFeedTimeSinceStart) > AppConstants.MaximumTimeWithoutData)
         {
            LogHelper.Log(LogLevel.Trace, ">> Deleted Files Timer Tick - Ran into timeout of no new data coming");
            CancelSearchOperation();
            return;
         }

         // With nothing queued the tick ends here, so completion is only noticed once a batch
         // marked as last call has been queued.
         if (_deletedFilesQueue.Count == 0)
            return;

         DeletedFilesQueueItem deletedFilesQueueItem = null;
         var deletedFilesInQueue = new List<DeletedFileViewModel>(100);

         // fileCountBeforeTick stays fixed to detect the first batch of a search; totalFiles
         // tracks the count including what has been gathered this tick.
         var fileCountBeforeTick = _deletedFiles.Count;
         var totalFiles = _deletedFiles.Count;
         // Drains batches until the queue is empty or the gathered files would reach the cap; only
         // each Dequeue is locked, so new batches may be queued while the loop runs.
         while (_deletedFilesQueue.Count > 0 && deletedFilesInQueue.Count + _deletedFiles.Count < AppConstants.MAXIMUM_DELETED_FILES_COUNT)
         {
            lock (_queueLock)
            {
               deletedFilesQueueItem = _deletedFilesQueue.Dequeue();
            }

            // A batch that would pass the cap is cut short, e.g. cap 1000, totalFiles 950 and a
            // batch of 80 add only GetRange(0, 50); the other 30 are dropped.
            deletedFilesInQueue.AddRange(totalFiles + deletedFilesQueueItem.DeletedFiles.Count > AppConstants.MAXIMUM_DELETED_FILES_COUNT ? deletedFilesQueueItem.DeletedFiles.GetRange(0, AppConstants.MAXIMUM_DELETED_FILES_COUNT - totalFiles) : deletedFilesQueueItem.DeletedFiles);
            totalFiles = _deletedFiles.Count + deletedFilesInQueue.Count;
            LogHelper.Log(LogLevel.Trace, String.Format(">> Deleted Files Timer Tick - Op ID: {0} Add Loop: {1} File Count: {2} Last Call: {3}", deletedFilesQueueItem.OpId, deletedFilesQueueItem.DeletedFiles.Count, totalFiles, deletedFilesQueueItem.LastCall));
         }

         // Everything gathered this tick goes into the collection in one call.
         _deletedFiles.AddRange(deletedFilesInQueue);

         // First time/chunk of records, select default item for the Notification Title and Restore text
         if (fileCountBeforeTick == 0 && _deletedFiles.Count > 0)
         {
            Execute.OnUIThread(UpdateDeletedFilesSelection);
            NotifyAllPropertiesChange();
         }

         // The status is refreshed on every tick that dequeued something, even if every batch was
         // empty.
         OnDeletedFileCountChanged();

         // deletedFilesQueueItem holds the last batch dequeued this tick, so only that batch's
         // LastCall flag decides whether the search is over.
         if (deletedFilesQueueItem != null)
         {
            // Reaching the cap also completes the search, so the screen reports completion instead
            // of waiting for data it would drop.
            if (deletedFilesQueueItem.LastCall || _deletedFiles.Count >= AppConstants.MAXIMUM_DELETED_FILES_COUNT)
            {
               LogHelper.Log(LogLevel.Trace, String.Format("Deleted Files - File Count: {0}  Last Call: {1}", _deletedFiles.Count, deletedFilesQueueItem.LastCall));

               CancelSearchOperation();
               OnDeletedFileSearchComplete();
            }
         }
      }

      public bool IsIdle
      {
         // Idle needs no search running, no restore running, and the subclass's own idle check.
         get { return !IsProcessingSearch && !_restoreFilesQueue.IsRestoringFiles && IsIdleAux();}
      }

      public bool IsNotRestoring
      {
         get { return !_restoreFilesQueue.IsRestoringFiles; }
      }

      public string SelectedInfoMessage
      {
         get
         {
            if (IsNoFileSelected)
               return Strings.FileDetails_No_files_selected;
            if (AreMultipleFilesSelected)
               return Strings.FileDetails_Multiple_files_selected;

            return string.Empty;
         }
      }

      public SelectionMode DeletedFilesSelectionMode
      {
         // Single selection while a search is filling the list, Extended once it has stopped.
         get { return (IsProcessingSearch ? SelectionMode.Single : SelectionMode.Extended); }
      }

      /// <summary>
      /// Used for binding to a checkbox in file restore screens. If this is true, the user will be shown the
      /// "Restore To Original Location" button/menu item.
      /// </summary>
      public bool IsRestoreToOriginalLocationVisible { get; set; }

      /// <summary>
      ///    Get whether or not a file is selected
      /// </summary>
      public bool IsSingleFileSelected
      {
         get { return _selectedDeletedFiles.Count == 1; }
      }

      public bool IsNoFileSelected
      {
         get { return _selectedDeletedFiles.Count == 0; }
      }

      public bool AreMultipleFilesSelected
      {
         get { return _selectedDeletedFiles.Count > 1; }
      }

      public bool AreOneOrMoreFilesSelected
      {
         get { return IsSingleFileSelected || AreMultipleFilesSelected; }
      }

      public bool CanRestore
      {
         get
         {
            // Also false once the product has expired, whatever is selected.
            return AreOneOrMoreFilesSelected && !_restoreFilesQueue.IsRestoringFiles && !_productData.HasExpired;
         }
      }

      public ObservableCollection<DeletedFileViewModel> DeletedFiles
      {
         get { return _deletedFiles; }
      }

      public DeletedFileViewModel DeletedFile
      {
         // Null when zero or several files are selected.
         get { return IsSingleFileSelected ? _selectedDeletedFiles[0] : null; }
      }

      /// <summary>
      /// Default key is empty, so a subclass that does not override this uses one request key for
      /// every input.
      /// </summary>
      public virtual string GetKeyFromInput(T input)
      {
         return string.Empty;
      }

      /// <summary>
      /// Criteria and the cancel flag are reset before clearing, and IsProcessingSearch is set
      /// before the request goes out so the timer runs and callbacks are accepted; a request
      /// already running under the same key is cancelled first.
      /// </summary>
      public void StartDeletedFileSearch(T input)
      {
         _lastSearchCriteria = input;
         _isCancelling = false;

         ClearDeletedFiles();
         OnStartDeletedFileSearch();
         IsProcessingSearch = true;
         _searchId = Guid.NewGuid().ToString();
         string key = GetKeyFromInput(input);
         if (_requestDeletedFiles.IsRequestInProgress(key))
         {
            _requestDeletedFiles.CancelRequest(key, false);
         }

         _requestDeletedFiles.PerformRequest(key, input, "");
      }

      /// <summary>
      /// Does nothing before the first search or after ClearLastSearch.
      /// </summary>
      public void RedoLastSearch()
      {
         if (_lastSearchCriteria != null)
            StartDeletedFileSearch(_lastSearchCriteria);
      }

      /// <summary>
      /// May be overridden in subclasses
      /// </summary>
      public virtual void CancelScreenSpecificOperations()
      {
      }

      /// <summary>
      /// Cancels the search only if one is running, but always lets the subclass cancel its own
      /// work.
      /// </summary>
      public void DoCancelButton()
      {
         if (IsProcessingSearch)
         {
            CancelSearchOperation();
         }

         CancelScreenSpecificOperations();
      }

      /// <summary>
      /// Stops the request under the last key, drops pending batches and turns processing off,
      /// which stops the timer; files already shown stay in the collection.
      /// </summary>
      public void CancelSearchOperation()
      {
         // no search has occurred yet – just cancel out and skip the rest of this code
         if (_lastSearchCriteria == null)
         {
            IsProcessingSearch = false;
            return;
         }

         String key = GetKeyFromInput(_lastSearchCriteria);
         if (_requestDeletedFiles != null && _requestDeletedFiles.IsRequestInProgress(key))
         {
            _isCancelling = true; // only set this here if we are actually running a request.
            _requestDeletedFiles.CancelRequest(key, false);
            _requestDeletedFiles.Clear();  // clear this before turning off the timer so the next data call won't get put into the old queue
         }
         // Pending batches are dropped even when no request was found running.
         lock (_queueLock)
            _deletedFilesQueue.Clear();

         IsProcessingSearch = false;
      }

      #region Restore Function

      public bool IsOpenAfterRestoreChecked
      {
         // Reads false while open-after-restore is disabled, but the stored choice is kept and
         // shows again once it is enabled.
         get
         {
            return _openAfterRestore && IsOpenAfterRestoreEnabled;
         }
         set { _openAfterRestore = value; }
      }

      public bool IsOpenAfterRestoreEnabled
      {
         get
         {
            // NOTE : only support one file because of safety.
            // UND-3881 blocking operation for server until remote capability with open is implemented AND security issues are addressed
            if (IsNetworkShareSelected())
               return false;

            return IsConnectedToLocalComputer && IsSingleFileSelected;
         }
      }

      /// <summary>
      /// Value handed to the restore queue; true only with the box checked, one file selected, a
      /// local connection and no network share.
      /// </summary>
      public bool OpenAfterRestore
      {
         get { return IsOpenAfterRestoreChecked && IsOpenAfterRestoreEnabled; }
      }

      #endregion Restore Function

      private bool _isProcessing;
      /// <summary>
      /// The setter starts the timer when a search begins, stops it when it ends, and restarts the
      /// no-data clock on start; the check and change are made under _isProcessingLock and the
      /// notification after it. The getter reads without the lock.
      /// </summary>
      public bool IsProcessingSearch
      {
         get { return _isProcessing; }
         set
         {
            // this can be accessed in a thread so only modify it under the lock
            lock (_isProcessingLock)
            {
               if (_isProcessing == value) return;

               _isProcessing = value;

               if (!_isProcessing && _timer.IsEnabled)
                  _timer.Stop();
               else if (_isProcessing && !_timer.IsEnabled)
                  _timer.Start();

               if (_isProcessing)
               {
                  _lastDataFeedTimeSinceStart = DateTime.Now;
               }
            }

            // Every binding refreshes, since CanCancel, the selection mode and IsIdle all derive
            // from this flag.
            NotifyAllPropertiesChange();
         }
      }

      public bool CanCancel
      {
         get { return IsProcessingSearch; }
      }

      public void ClearDeletedFiles()
      {
         // When both are already empty this returns before the selection event and status update.
         if (_deletedFiles.Count == 0 && _deletedFilesQueue.Count == 0)
         {
            return;
         }

         lock (_queueLock)
         {
            _deletedFilesQueue.Clear();
         }

         _deletedFiles.Clear();
         _selectedDeletedFiles.Clear();

         Execute.OnUIThread(UpdateDeletedFilesSelection);
         OnDeletedFileCountChanged();
      }

      public void ClearLastSearch()
      {
         _lastSearchCriteria = null;
      }

      /// <summary>
      /// Order: stop the search, empty results and selection, make sure processing is off, then let
      /// the subclass react and refresh the display name.
      /// </summary>
      protected void UndeleteManager_OnChangedComputer(Object sender, EventArgs e)
      {
         CancelSearchOperation();
         ClearDeletedFiles();
         IsProcessingSearch = false;

         HandleChangedComputer();

         NotifyOfPropertyChange(() => ComputerDisplayName);
      }

      protected void UndeleteManager_OnUpdatedDeletedFiles(object sender, UndeleteRequestResponseArgs e)
      {
         // ignore results when we are not searching
         if (_isCancelling || _isProcessing == false)
            return;

         Execute.OnUIThread(() =>
         {
            LogHelper.Log(LogLevel.Trace, String.Format(">> OnUpdatedDeletedFiles: Op ID: {0,3}  New Count: {1,4}  Last Call: {2}", e.OpId, _deletedFiles.Count, e.LastCall));

            if (_lastSearchCriteria == null)
               return;

            String key = GetKeyFromInput(_lastSearchCriteria);
            String resKey = (String)e.Key;

            // check if the current search matches the last key
            if (resKey != key || _requestDeletedFiles.HasKey(resKey) == false)
            {
               LogHelper.Log(LogLevel.Trace, String.Format("OnUpdatedDeletedFiles: Key on callback '{0}' was different from expected {1}", resKey, key));
               return;
            }

            // At the cap, further data only ends the search and is not queued.
            if (_deletedFiles.Count >= AppConstants.MAXIMUM_DELETED_FILES_COUNT)
            {
               IsProcessingSearch = false;
               return;
            }

            var deletedFilesQueueItem = new DeletedFilesQueueItem
            {
               OpId = e.OpId,
               HasNewContent = e.HasNewContent,
               LastCall = e.LastCall,
               DeletedFiles = new List<DeletedFileViewModel>()
            };

            // lock on the request's own lock for this key while reading its output
            Object qLock = _requestDeletedFiles.Lock(resKey);

            if (qLock == null)
               throw new Exception("Deleted files lock is null");

            lock (qLock)
            {
               List<DeletedFileInfo> files;
               // The batch comes in e.Data when the callback carries it; otherwise the request's
               // output for the key is read, under that key's lock.
               if (e.Data == null)
               {
                  files = _requestDeletedFiles.Output(resKey);
               }
               else
               {
                  files = (List<DeletedFileInfo>)e.Data;
               }

               foreach (DeletedFileInfo fileInfo in files)
               {
                  deletedFilesQueueItem.DeletedFiles.Add(new DeletedFileViewModel(fileInfo));
               }
            }

            LogHelper.Log(LogLevel.Trace, String.Format(">> OnUpdatedDeletedFiles - Op ID: {0}  New Count: {1}  Last Call: {2}", e.OpId, deletedFilesQueueItem.DeletedFiles.Count, e.LastCall));
            // An empty batch adds nothing and is dropped, unless it is the last one: that one is
            // queued behind the earlier batches, so the tick shows them and then ends the search.
            if (deletedFilesQueueItem.DeletedFiles.Count == 0 && !e.LastCall)
            {
               return;
            }

            lock (_queueLock)
            {
               _deletedFilesQueue.Enqueue(deletedFilesQueueItem);
               // Queueing restarts the no-data clock, so a search that keeps receiving data is not
               // timed out by the tick.
               _lastDataFeedTimeSinceStart = DateTime.Now;
            }
         });
      }

      public int NumberOfDeletedFiles
      {
         // Zero when the collection is null.
         get { return _deletedFiles == null ? 0 : _deletedFiles.Count; }
      }

      public List<DeletedFileViewModel> SelectedDeletedFiles
      {
         // The getter returns a copy, so changing the returned list does not change the selection;
         // assign through the setter instead.
         get { return new List<DeletedFileViewModel>(_selectedDeletedFiles); }
         set
         {
            _selectedDeletedFiles.Clear();
            _selectedDeletedFiles.AddRange(value);

            // The setter does not touch the view models' IsSelected flags.
            NotifyAllPropertiesChange();
         }
      }

      public bool IsConnectedToLocalComputer
      {
         get { return _settingsManager.IsConnectedToLocalComputer; }
      }

      /// <summary>
      /// Matches by IsEqual on the wrapped records, so another wrapper of the same file is found;
      /// only the first match is removed.
      /// </summary>
      public void RemoveItemFromDeletedFiles(DeletedFileViewModel deletedFileViewModel)
      {
         DeletedFileViewModel itemToRemove = null;
         foreach (var deletedFileViewModelItem in DeletedFiles)
         {
            if (deletedFileViewModelItem.IsEqual(deletedFileViewModel))
            {
               itemToRemove = deletedFileViewModelItem;
               break;
            }
         }

         if (itemToRemove != null)
         {
            DeletedFiles.Remove(itemToRemove);
            RefreshRestoreControls();
         }
      }

      public void OnDeletedFileCountChanged()
      {
         UpdateStatus();
      }

      public void RefreshRestoreControls()
      {
         OnDeletedFileCountChanged();
         NotifyOfPropertyChange(() => CanRestore);
      }

      /// <summary>
      /// Keeps the selection in step with the deleted files: selects the first file when files arrive
      /// and nothing is selected, and clears the selection when the files are emptied.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="args">args is never accessed, but kept for the signature match</param>
      protected void DeletedFilesOnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs args)
      {
         bool shouldUpdate = false;
         // Runs after every collection change; a selection that points at files no longer in a
         // non-empty collection is left as is.
         if (_selectedDeletedFiles.Count == 0 && _deletedFiles.Count > 0)
         {
            _selectedDeletedFiles.Clear();
            _selectedDeletedFiles.Add(_deletedFiles[0]);
            shouldUpdate = true;
         }
         else if (_deletedFiles.Count == 0 && _selectedDeletedFiles.Count > 0)
         {
            _selectedDeletedFiles.Clear();
            shouldUpdate = true;
         }
         if (shouldUpdate)
         {
            Execute.OnUIThread(UpdateDeletedFilesSelection);
            NotifyAllPropertiesChange();
         }
      }

      // This is the end of the road for all restores, except for restoring to the location where the file was deleted from
      public void RestoreSomewhereElse(String destination)
      {
         // With nothing selected this returns before the restore queue is called; otherwise the
         // selection list itself is handed over.
         if (!AreOneOrMoreFilesSelected)
            return;

         _restoreFilesQueue.Restore(GetRestoreOrDeleteSource(), _selectedDeletedFiles, OpenAfterRestore, destination);

         OnRestoreOperationStart();
      }

      /// <summary>
      /// Asks for confirmation once the selection reaches MIN_NUMBER_OF_FILES_FOR_WARNING, then
      /// opens a folder picker for the computer of the first selected file, passing the destination
      /// overload above as its callback.
      /// </summary>
      public void RestoreSomewhereElse()
      {
         if (!AreOneOrMoreFilesSelected)
            return;

         if (_selectedDeletedFiles.Count >= AppConstants.MIN_NUMBER_OF_FILES_FOR_WARNING)
         {
            if (!ConfirmRestoreOrDelete(true, _selectedDeletedFiles.Count))
               return;
         }

         IWindowManager windowManager = Container.Get<IWindowManager>();

         // UND-4351
         string computerName = _selectedDeletedFiles[0].ComputerName;

         IFindDirectory findDirVM = Container.Get<IFindDirectory>();
         ((FindDirectoryViewModel)findDirVM).PrepareToBeShown(computerName, RestoreSomewhereElse);
         windowManager.ShowDialog(findDirVM);
      }

      public void RestoreToOriginalLocation()
      {
         if (!AreOneOrMoreFilesSelected)
            return;

         if (_selectedDeletedFiles.Count >= AppConstants.MIN_NUMBER_OF_FILES_FOR_WARNING)
         {
            if (!ConfirmRestoreOrDelete(true, _selectedDeletedFiles.Count))
               return;
         }

         // Passes an empty destination, unlike the RestoreSomewhereElse path, which passes the
         // chosen folder.
         _restoreFilesQueue.Restore(GetRestoreOrDeleteSource(), _selectedDeletedFiles, OpenAfterRestore, "");

         OnRestoreOperationStart();
      }

      /// <summary>
      /// ShouldProceed is reset before the dialog is shown so an answer left from an earlier use
      /// cannot carry over, and is read back after ShowDialog returns. The recovery-bin flag is
      /// true only for RecoverFilesViewModel instances.
      /// </summary>
      public bool ConfirmRestoreOrDelete(bool isRestoring, int numFiles)
      {
         bool isFromRecoveryBin = (this is RecoverFilesViewModel) ;

         IWindowManager windowManager = Container.Get<IWindowManager>();
         var restoreOrDeleteConfirmationViewModel = (RestoreOrDeleteConfirmationViewModel)Container.Get<IRestoreOrDeleteConfirmation>();
         restoreOrDeleteConfirmationViewModel.ShouldProceed = false;
         restoreOrDeleteConfirmationViewModel.IsRestoring = isRestoring;
         restoreOrDeleteConfirmationViewModel.NumFiles = numFiles;
         restoreOrDeleteConfirmationViewModel.IsFromRecoveryBin = isFromRecoveryBin;
         windowManager.ShowDialog(restoreOrDeleteConfirmationViewModel);

         return restoreOrDeleteConfirmationViewModel.ShouldProceed;
      }
   }
}
