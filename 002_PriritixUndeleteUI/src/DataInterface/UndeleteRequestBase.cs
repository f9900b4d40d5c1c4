/*
 * PerformRequest and PerformRequestList cancel a running operation when ShouldCancelOldRequest
 * allows, and resolve an empty computer name to the manager's current computer. They then start
 * the call through the derived Aux method with Callback as the sink and keep the returned
 * operation id. Callback copies each batch into the output list under the lock and raises
 * OnUpdatedData through DataChanged. A zero id means idle; Clear and CancelRequest reset it, so
 * callbacks arriving afterwards are dropped.
 */
using System;
using System.Collections.Generic;

using Priritix.Logging;
using Undelete.API;

namespace Priritix.Undelete.UI.DataInterface
{
  public abstract class UndeleteRequestBase<I, O>
  {
    #region Data Members

    public event UpdateEventHandler OnUpdatedData;
    public UndeleteManager _undeleteMgr;
    /// <summary>
    /// True from the start of a request until its first successful callback, and reported as
    /// hasNewContent for that batch only.
    /// </summary>
    protected bool _isFirstCallback;
    /// <summary>
    /// Zero means no operation is running, which is all IsRequestInProgress checks.
    /// </summary>
    protected UInt32 _opId;
    protected List<O> _output;
    /// <summary>
    /// Passed unchanged into every UndeleteRequestResponseArgs raised by DataChanged.
    /// </summary>
    protected object _key;

    #endregion

    #region Public Interface Methods

    //implemented by derived class to perform the actual call into the API
    public abstract UInt32 PerformRequestAux(string computerName, I input, HandleCallBackData callback);
  
    //implemented by derived class to marshal the response data into the expected C# class
    public abstract void CopyResponseData(OutDataStruct data);

    protected object _lock = new object();  //multiple operations can be in flight and this lock allows safe access to out member list

    public UndeleteRequestBase(UndeleteManager mgr, object key = null)
    {
      _output = new List<O>();
      _undeleteMgr = mgr;
      _key = key;
    }

    /// <summary>
    /// Zeroing the id makes IsRequestInProgress false and makes Callback ignore any later callback
    /// for the old operation.
    /// </summary>
    protected void Clear()
    {
      _isFirstCallback = false;
      _opId = 0;
      lock (_lock)
      {
        _output.Clear();
      }
    }

    public object Lock
    {
      get { return _lock; }
    }
    public List<O> Output
    {
      get { return _output; }
    }

    public bool IsRequestInProgress
    {
      get { return _opId != 0; }
    }

    /// <summary>
    /// Throws unless a derived class overrides it, so PerformRequestList fails for requests without
    /// list support.
    /// </summary>
    public virtual UInt32 PerformRequestListAux(string computerName, List<I> input, HandleCallBackData callback)
    {
      throw new Exception("The request does not support the list interface");
    }

    public void CancelRequest(bool notifyUI = false)
    {
      if (IsRequestInProgress)
      {
        // CancelOperation is given the operation id before Clear resets it. The id is kept so
        // that the notification that follows carries it too.
        UInt32 opId = _opId;
        Service.CancelOperation(_opId);
        Clear();
        if (notifyUI)
        {
          DataChanged(opId, true, true);
        }
      }
    }

    /// <summary>
    /// A derived class returning false lets a new request start while the old one runs; the stored
    /// id is then overwritten by the new one.
    /// </summary>
    public virtual bool ShouldCancelOldRequest()
    {
      return true;
    }

    public void PerformRequest(I input, string computerName = "")
    {
      string oldComputerName = computerName;
      if (IsRequestInProgress && ShouldCancelOldRequest())
      {
        CancelRequest();
      }
      _isFirstCallback = true;
      // With the default "" argument, the request runs against _undeleteMgr.CurrentComputerName.
      computerName = (computerName == "") ? _undeleteMgr.CurrentComputerName : computerName;
      _opId = PerformRequestAux(computerName, input, Callback);
      // The computer is logged only when an explicit name differs from the current one, e.g.
      // "SRV1" while the current is "PC" gives "; Computer: SRV1".
      string computerMessage = ((string.IsNullOrEmpty(oldComputerName)) || (oldComputerName ==  _undeleteMgr.CurrentComputerName)) ? string.Empty : "; Computer: " + oldComputerName;
      // A null reference input, or a value-type default such as 0, is logged as "No parameters".
      String inputStr = Equals(input, default(I))
        ? "No parameters"
        : "Parameter: " + input;
      LogHelper.Log(String.Format("API Request : Class: {0,-36} Op ID: {1,-3}; {2}{3}", 
                                GetType().Name, _opId, inputStr, computerMessage));

    }

    public void PerformRequestList(List<I> input, string computerName = "")
    {
      string oldComputerName = computerName;
      if (IsRequestInProgress && ShouldCancelOldRequest())
      {
        CancelRequest();
      }
      _isFirstCallback = true;
      computerName = (computerName == "") ? _undeleteMgr.CurrentComputerName : computerName;
      _opId = PerformRequestListAux(computerName, input, Callback);
      string computerMessage = ((string.IsNullOrEmpty(oldComputerName)) || (oldComputerName ==  _undeleteMgr.CurrentComputerName)) ? string.Empty : "; Computer: " + oldComputerName;
      String inputStr = Equals(input, default(I))
        ? "No parameters"
        : "Parameter: " + input;
      LogHelper.Log(String.Format("API Request (list input) : Class: {0,-36} Op ID: {1,-3}; {2}{3}",
                                GetType().Name, _opId, inputStr, computerMessage));
    }

    public virtual void Callback(OutDataStruct data)
    {
      LogHelper.Log(LogLevel.Verbose, String.Format("API Callback: Class: {0,-36} Op ID: {1,-3}; Op Handle: {2}; Completed: {3}",
                            GetType().Name, _opId, data.uiOperationHandle, data.bComplete));
      if (_opId == 0)
      {
        //ignore.  This means we were cancelled and are in the process of recovering.  So we can't touch the buffer that we allocated
        return;
      }
      // bComplete equal to 1 marks the final callback of the operation.
      bool lastCall = data.bComplete == 1;
      // An error or an empty output pointer empties the list and zeroes the id, then reports the
      // error with hasNewContent true and lastCall taken from the callback.
      if ((data.errorCode != 0) || (data.output == IntPtr.Zero))
      {
        Clear(); //release the list when we error out
        DataChanged(data.uiOperationHandle, true, lastCall, data.errorCode, data.ErrorMessage);
      }
      else
      {
        lock (_lock)
        {
          // Holding the lock lets readers that take Lock see a whole batch or none of it.
          CopyResponseData(data);
        };
        if (lastCall)
        {
          //we are done!
          _opId = 0;
        }
        // The flag is read before it is reset, so only the first successful batch reports new
        // content.
        bool firstCall = _isFirstCallback;
        _isFirstCallback = false;
        DataChanged(data.uiOperationHandle, firstCall, lastCall);
      }
    }

    protected virtual string CallbackInformation
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// Logs the response and then raises OnUpdatedData. With no subscribers it only logs.
    /// </summary>
    protected void DataChanged(UInt32 opId, bool hasNewContent, bool lastcall, Int32 error = 0, string errMsg = "", Object data = null)
    {
      LogHelper.Log(string.Format("API Response: Class: {0,-36} Op ID: {1,-3}; Last Call: {2,5}, Callback Information: {3}; New Content: {4}; Error: {5}",
                             GetType().Name, opId, lastcall, CallbackInformation, hasNewContent, error));
      if (OnUpdatedData != null)
      {
        OnUpdatedData(this, new UndeleteRequestResponseArgs(opId, hasNewContent, lastcall, error, errMsg, _key, data));
      }
    }

    #endregion

  }
}
