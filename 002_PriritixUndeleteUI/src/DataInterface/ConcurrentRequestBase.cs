/*
 * Keeps one request object per key and passes all their updates out through one event.
 * PerformRequest asks the subclass factory for a request the first time it sees a key, subscribes
 * to that request's update event and stores it. Every later call with the same key reuses the
 * stored object. Lock, Output, IsRequestInProgress and CancelRequest look up the key. For an
 * unknown key they give null, a new empty list or false, or they do nothing.
 */
using System.Collections.Generic;


namespace Priritix.Undelete.UI.DataInterface
{
    public abstract class ConcurrentRequestBase<K, I, O>
    {
        public UndeleteManager _undeleteMgr;
        readonly Dictionary<K, UndeleteRequestBase<I, O>> _requestTable;

        /// <summary>
        /// PerformRequest calls this only for a key that has no request yet, and then stores the
        /// returned object for that key.
        /// </summary>
        public abstract UndeleteRequestBase<I, O> CreateNewRequest(K key);

        public ConcurrentRequestBase(UndeleteManager mgr)
        {
            _requestTable = new Dictionary<K, UndeleteRequestBase<I, O>>();
            _undeleteMgr = mgr;
        }

        public bool HasKey(K key)
        {
            return _requestTable.ContainsKey(key);
        }

        public void Clear()
        {
            foreach (UndeleteRequestBase<I,O> request in _requestTable.Values)
            {
                // Cancels without notifying the UI. Removing the handler means a discarded request
                // can no longer raise OnUpdatedData through this object.
                request.CancelRequest(false);
                request.OnUpdatedData -= HandleUpdatedData;
            }
            _requestTable.Clear();
        }

        public object Lock(K key)
        {
            // Returns null for an unknown key, and lock(null) throws, so callers that lock on the
            // result must check it first.
            return _requestTable.ContainsKey(key) ? _requestTable[key].Lock : null;
        }


        public List<O> Output(K key)
        {
            // The empty list for an unknown key is new on each call and is not stored.
            return _requestTable.ContainsKey(key) ? _requestTable[key].Output : new List<O>();
        }

        public bool IsRequestInProgress(K key)
        {
            return _requestTable.ContainsKey(key) && _requestTable[key].IsRequestInProgress;
        }
        
        public void CancelRequest(K key, bool notifyUI = false)
        {
            if (_requestTable.ContainsKey(key))
            {
                _requestTable[key].CancelRequest(notifyUI);
            } 
        }

        public void PerformRequest(K key, I input, string computerName = "")
        {
            if (!_requestTable.ContainsKey(key))
            {
                UndeleteRequestBase<I, O> newRequestObject = CreateNewRequest(key);

                newRequestObject.OnUpdatedData += HandleUpdatedData;
                _requestTable[key] = newRequestObject;
            }

            // For a key that already exists, the new input and computer name go to the request
            // made earlier.
            _requestTable[key].PerformRequest(input, computerName);
        }

        void HandleUpdatedData(object sender, UndeleteRequestResponseArgs e)
        {
            // Raises the event again with this object as sender, so subscribers see the table and
            // not the single request.
            if (OnUpdatedData != null)
               OnUpdatedData(this, e);
        }

        public event UpdateEventHandler OnUpdatedData;
    }
}
