using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Undelete.API
{
  #region Service
  /// <summary>
  /// This class is used to provide straight forward proxy info to internal API classes
  /// Provides no access externally to the class, but serves just like a namespace, if that is what you were looking for.
  /// </summary>
  
  public sealed class Proxy
  {
    private static bool m_shuttingDownStarted = false;

    private Proxy()
    {
    }

    /// <summary>
    /// The communication library is loaded once, the first time any Proxy member is used, so
    /// callers need not call Load themselves.
    /// </summary>
    static Proxy()
    {
      g_loaded = false;
      Load();
      m_shuttingDownStarted = false;
    }

    #region C-Called, DLL-Exported functions

    /// <summary>
    /// This method loads the Undelete Comassembly. Don't call this unless you REALLY have to, since it is always launched from the de-constructor
    /// </summary>
    /// <returns>always returns 0 for success from the commsystem at the moment.</returns>
    [DllImport("Undelete.API.Foundation.dll", EntryPoint = "LoadCommSystem", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern UInt32 LoadCommSystem();

    /// <summary>
    /// This method unloads the Undelete Comassembly. Don't call this unless you REALLY have to, since it is always launched from the de-constructor
    /// </summary>
    /// <returns>Always returns zero at the moment for success</returns>
    [DllImport("Undelete.API.Foundation.dll", EntryPoint = "UnloadCommSystem", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern UInt32 UnloadCommSystem();
    /// <summary>
    /// returns a value indicating success or failure for initiating the operation.
    /// input is the InputDataStruct poitner containing the request information.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [DllImport("Undelete.API.Foundation.dll", EntryPoint = "SendRequest", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern UInt32 _StartOperation(IntPtr input);
    /// <summary>
    /// this function is responsible for sending an asynchronous cancellation. The computer name is neccesary because we handle conversion from IPAddress to ComputerName in the API. the
    /// feedback we send back to the UI would be useless without this info.
    /// </summary>
    /// <param name="computerName"></param>
    /// <param name="operationHandle"></param>
    [DllImport("Undelete.API.Foundation.dll", EntryPoint = "CancelOperation", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern void _CancelOperation([MarshalAs(UnmanagedType.BStr)]String computerName, UInt32 operationHandle);

    public static void DoFoo()
    {
    }

    #endregion

    [DllImport("UDRIDLL.dll", EntryPoint = "RemoteInstallEx", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 RemoteInstallEx([MarshalAs(UnmanagedType.LPTStr)] String computerName, [MarshalAs(UnmanagedType.LPTStr)] String domainName, [MarshalAs(UnmanagedType.LPTStr)] String userName, [MarshalAs(UnmanagedType.LPTStr)] String password, [MarshalAs(UnmanagedType.LPTStr)] String sourceDir, [MarshalAs(UnmanagedType.LPTStr)] String installDir,
      InstallActions action);

    private static bool g_loaded;

    #region Ccall loader and unloader
    /// <summary>
    /// Loads only when not already loaded, so a repeat call returns 0 without touching the native
    /// library.
    /// </summary>
    public static UInt32 Load()
    {
      UInt32 Result = 0;

      if (!g_loaded)
      {
        Result = LoadCommSystem();
        // The flag is set whatever LoadCommSystem returns, so a failed load is not retried by a
        // later Load.
        g_loaded = true;
      }

      return Result;
    }

    public static UInt32 Unload()
    {
      UInt32 Result = 0;

      if (g_loaded)
      {
        // Set before unloading and never cleared in Unload, so once shutdown starts StartOperation
        // refuses new requests for the rest of the process.
        m_shuttingDownStarted = true;
        Result = UnloadCommSystem();
        g_loaded = false;
      }

      return Result;
    }
    #endregion

    /// <summary>
    /// This is used as a proxy to the C-called method of the same name.
    /// 
    /// It is useful because it keeps track of incoming and outgoing requests.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static UInt32 StartOperation(IntPtr input, String computerName)
    {
      // Returns 0 without sending anything, so callers cannot tell a refused request from one that
      // returned 0.
      if (m_shuttingDownStarted) //no new operation requests are avialable if we're shutting down. 
      {
        return 0;
      }
      // Reads the request header back from the unmanaged pointer only for logging and bookkeeping;
      // the same pointer is then passed unchanged to the native call.
      InputDataStruct Input = (InputDataStruct)Marshal.PtrToStructure(input, typeof(InputDataStruct));

      Service.Log(((CallType)Input.uiCallNumber).ToString() + ": " + Input.uiOperationHandle.ToString() + " - outgoing request!");

      // Normalises the given name so entries in the dig-deeper table compare equal to later
      // requests for the same machine.
      String machineName = Service.GetComputerNameForProperty(computerName); //to ensure that the digdeeper associated call comes somthing that can be associated with an agnet

      if (Input.uiCallNumber == (UInt32)CallType.UEGetDeletedFilesCallType)
      {
        // Records this deep search as the active one for the machine, keyed by its operation
        // handle.
        Service.m_htDigDeeperJobHandleTable[Input.uiOperationHandle] = machineName;
      }
      else if (Input.uiCallNumber == (UInt32)CallType.UEGetDeletedFilesCallType ||
        Input.uiCallNumber == (UInt32)CallType.UEUndeleteFilesCallType ||
        Input.uiCallNumber == (UInt32)CallType.RescueFileCallType)
      {
        bool found = false;
        UInt32 key = 0;
        // Only the first dig-deeper job found for the machine is cancelled, even if the table
        // holds several entries for it.
        foreach (UInt32 iKey in Service.m_htDigDeeperJobHandleTable.Keys)
        {
          if ((string)Service.m_htDigDeeperJobHandleTable[iKey] == machineName)
          {
            key = iKey;
            found = true;
            break;
          }
        }

        if (found)
        {
          //send a cancellation to any other digdeeper search operation because this one pre-empts (e.g. it is the same)
          CancelOperation(machineName, key);
        }
      }
      return _StartOperation(input);
    }

    /// <summary>
    /// proxies the calls to the C-called DLL version of the same function
    /// But before this is done, manipulates the service and registers that
    /// it has been cancelled.
    /// </summary>
    /// <param name="operationHandle">the id of the operation to cancel</param>
    public static void CancelOperation(String computerName, UInt32 operationHandle)
    {
      // The handle is dropped from the table before the native cancel is sent; removing a handle
      // that is not present does nothing.
      Service.m_htDigDeeperJobHandleTable.Remove(operationHandle);

      Service.Log(computerName + ": " + operationHandle.ToString() + " - cancel request!");
      _CancelOperation(computerName, operationHandle);
    }

  }
  #endregion
}
