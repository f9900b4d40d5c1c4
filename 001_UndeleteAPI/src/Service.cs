using System;
using System.Collections.Generic;
using System.Text;

using System.Collections;
using System.Linq;
using System.IO;

using System.Threading;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text.RegularExpressions;

namespace Undelete.API
{
    /// <summary>
    /// All state is static, and the instance constructor adds nothing. Every caller in the process
    /// therefore shares one handle counter, one callback table, one allocation registry and one
    /// property cache.
    /// </summary>
    public class Service
    {
        /// <summary>
        /// Raised by Shutdown just before the proxy is unloaded, and cleared by the static
        /// constructor.
        /// </summary>
        public static bool m_shuttingDownStarted;
        public static Hashtable m_htCallData;
        /// <summary>
        /// Maps a request Guid to a Stack of BSTR pointers made by AllocMemoryForBSTR. FreeMemory
        /// pops them and frees each with FreeBSTR. The table is synchronized because request
        /// threads and the response dispatcher both free through it.
        /// </summary>
        static Hashtable m_htStringAllocations;
        /// <summary>
        /// Same scheme for AllocHGlobal blocks made by AllocMemory, which FreeMemory releases with
        /// FreeHGlobal.
        /// </summary>
        static Hashtable m_htMemAllocations;
        /// <summary>
        /// Maps an operation handle to the HandleCallBackData registered for it. Every read and
        /// write goes through g_handleSyncObj rather than a synchronized wrapper.
        /// </summary>
        static Hashtable m_htCallback;
        /// <summary>
        /// Holds the delegate whose function pointer every request carries. Keeping it in a static
        /// field keeps the delegate reachable, so the garbage collector cannot reclaim it while
        /// native code may still call through that pointer.
        /// </summary>
        static CallbackType m_callBackType;
        /// <summary>
        /// Property cache. The key is the name from GetComputerNameForProperty (uppercased, or
        /// LOCALHOST for this machine) and the value is a _PropertyInputData. Entries are created
        /// on first lookup and are never removed in this class.
        /// </summary>
        static Hashtable m_propertyTable;
        /// <summary>
        /// Maps an operation handle to the normalized machine name a property request was about.
        /// Reply handlers use it to store the reply under the right cache key, and fall back to
        /// LOCALHOST when a handle has no entry.
        /// </summary>
        static Hashtable m_computernameHandleTable;
        /// <summary>
        /// Replies waiting for the dispatch thread, guarded by m_responseQueueSyncObject.
        /// </summary>
        static Queue<OutDataStructWarrper> m_incomingDataQueue;
        /// <summary>
        /// Guards the fields of a cache entry while they are copied in or out. It does not guard
        /// m_propertyTable itself, whose lookups and inserts happen outside it.
        /// </summary>
        static object m_propertySyncObject;
        /// <summary>
        /// Push-install jobs in arrival order. Every access is made under m_piSyncObject.
        /// </summary>
        static readonly Queue<PIData> m_piQueue;
        static readonly object m_responseQueueSyncObject = new object();
        static object m_piSyncObject = new object();
        /// <summary>
        /// True while a PushinstallThreadProc worker is draining m_piQueue. Outside the static
        /// constructor it is read and written only under m_piSyncObject, and that is what limits
        /// the draining to one worker.
        /// </summary>
        static bool m_piThreadRunning;
        public static Hashtable m_htDigDeeperJobHandleTable;

        /// <summary>
        /// Number of DispatchResponse threads currently inside their loop. QueueResponse starts a
        /// new one only while this reads zero, and the value is changed only through Interlocked.
        /// </summary>
        static long DispatchResponseCnt = 0;
        static object m_logSyncObject = new object();

        /// <summary>
        /// Called from the static constructor, so the proxy is loaded on the first use of Service.
        /// </summary>
        public static void Startup()
        {
            Proxy.Load();
        }

        public static void Shutdown()
        {
            // The flag goes up before the proxy is unloaded, so anything that checks it while
            // unloading runs already sees true.
            m_shuttingDownStarted = true;
            Proxy.Unload();
        }

        public static void DoBar()
        {
        }

        /// <summary>
        /// Queues a reply for the background dispatcher and starts a dispatcher thread when the
        /// counter shows none running. The reply is then handled off the caller's thread. Enqueue
        /// and the counter check both happen under the lock that the dispatcher also uses for its
        /// empty check.
        /// </summary>
        private static void QueueResponse(OutDataStructWarrper data)
        {
            lock (m_responseQueueSyncObject)
            {
                m_incomingDataQueue.Enqueue(data);
                if (m_incomingDataQueue.Count() > 0 && 0 == Interlocked.Read(ref DispatchResponseCnt))
                {
                    Thread th = new Thread(DispatchResponse);
                    th.Start();
                }
            }
        }

        /// <summary>
        /// Drains m_incomingDataQueue one item at a time. Each wrapper is taken under the lock and
        /// handed to its registered callback outside the lock. Then every buffer allocated under
        /// the wrapper's Guid is freed. The method returns as soon as it finds the queue empty.
        /// </summary>
        private static void DispatchResponse()
        {
            Interlocked.Increment(ref DispatchResponseCnt);

            try
            {
                while (true)
                {
                    OutDataStructWarrper warrper = null;
                    lock (m_responseQueueSyncObject)
                    {
                        if (m_incomingDataQueue.Count() == 0)
                            return;
                        else
                            warrper = m_incomingDataQueue.Dequeue();
                    }

                    // The callback runs before FreeMemory, so unmanaged memory owned by the
                    // wrapper's Guid is still valid while the callback reads the reply. After the
                    // next line, those pointers no longer refer to allocated memory.
                    HandleAllCallTypeWithData(warrper.data);
                    FreeMemory(warrper.guid);
                }
            }
            finally
            {
                // This runs both on the empty-queue return and when a callback throws. The counter
                // therefore never stays raised, and a later QueueResponse can start a fresh
                // thread.
                Interlocked.Decrement(ref DispatchResponseCnt);
            }
        }

        /// <summary>
        /// Builds a wrapper with a fresh Guid that holds a copy of the reply's scalar fields. The
        /// output pointer is not copied, so the copy carries no reply payload.
        /// </summary>
        private static void QueueResponse(OutDataStruct data)
        {
            OutDataStructWarrper newData = new OutDataStructWarrper();
            newData.guid = Guid.NewGuid();
            newData.data = new OutDataStruct();
            newData.data.bComplete = data.bComplete;
            newData.data.errorCode = data.errorCode;
            newData.data.ErrorMessage = data.ErrorMessage;
            newData.data.uiCallNumber = data.uiCallNumber;
            newData.data.uiCntStruct = data.uiCntStruct;
            newData.data.uiOperationHandle = data.uiOperationHandle;

            CallType callType = (CallType)data.uiCallNumber;
            switch (callType)
            {
                case CallType.ConnectRemoteMachineCallType:
                    break;
                case CallType.RefreshCallType:
                    break;
                case CallType.RescueFileCallType:
                    break;
                case CallType.DeleteFileCallType:
                    break;
                case CallType.DeleteAllFileCallType:
                    break;
                case CallType.SetNewPropertiesCallType:
                    break;
                case CallType.GetCurrentPropertiesCallType:
                    break;
                case CallType.GetCurrentExclusionListCallType:
                    break;
                case CallType.SetNewExclusionListCallType:
                    break;
                case CallType.GetDirectoryListCallType:
                    break;
                case CallType.DeleteDirectoryCallType:
                    break;
                case CallType.RecoverDirectoryCallType:
                    break;
                case CallType.GetVolumeListCallType:
                    break;
                case CallType.SearchBinCallType:
                    break;
                case CallType.SearchDeletedFileCallType:
                    break;
                case CallType.SearchRecoverFileCallType:
                    break;
                case CallType.GetLBDirectoryListCallType:
                    break;
                case CallType.GetLBFileListCallType:
                    break;
                case CallType.VerifyPathCallType:
                    break;
                case CallType.GetFileExtensionCallType:
                    break;
                case CallType.SetFileExtensionCallType:
                    break;
                case CallType.UEGetDeletedFilesCallType:
                    break;
                case CallType.UEUndeleteFilesCallType:
                    break;
                case CallType.UEEngineShutdownCallType:
                    break;
                case CallType.UEUndeletedCallType:
                    break;
                case CallType.UEPartUndeletedCallType:
                    break;
                case CallType.UERecordUnavailableCallType:
                    break;
                case CallType.UEInsufficientPrivCallType:
                    break;
                case CallType.UEUndeletedAttribFailCallType:
                    break;
                case CallType.UEPartUndeleteAttribFailCallType:
                    break;
                case CallType.UENoFreeSpaceCallType:
                    break;
                case CallType.UEDialogBoxUpCallType:
                    break;
                case CallType.UEGetFileSystemCallType:
                    break;
                case CallType.CtlGetWipeProgCallType:
                    break;
                case CallType.CtlGetWipeStatusCallType:
                    break;
                case CallType.CtlStartManualWipeCallType:
                    break;
                case CallType.CtlCancelManualWipeCallType:
                    break;
                case CallType.GetCommonBinCallType:
                    break;
                case CallType.GetRecoveryBinListCallType:
                    break;
                case CallType.GetApplicationExtensionList:
                    break;
                case CallType.AddApplicationExtensions:
                    break;
                case CallType.RemoveApplicationExtensions:
                    break;
                case CallType.GetApplicationStatistics:
                    break;
                case CallType.GetConnectedRemoteSharesCallType:
                    break;
                case CallType.ReconnectRemoteShareCallType:
                    break;
                case CallType.CreateNewRemoteShareCallType:
                    break;
                case CallType.DisconnectRemoteShareCallType:
                    break;
                case CallType.GetFileVersionsCallType:
                    break;
                case CallType.GetLicenseDataCallType:
                    break;
                case CallType.GetVolumeInfoListCallType:
                    break;
                case CallType.SetApplicationExtensionListCallType:
                    break;
                case CallType.GetViewVersionComputerNameAndPathCallType:
                    break;
            }
        }

        /// <summary>
        /// Runs once, before the first use of Service. Field initializers such as g_handleSyncObj
        /// and _regDrives have already run, so the InitProperty call at the end can take handles
        /// and register callbacks. The tables and m_callBackType must be set before Startup and
        /// InitProperty, because InitProperty sends the first property request through the proxy.
        /// If Startup or InitProperty throws, the type fails to initialize and every later use of
        /// Service throws TypeInitializationException.
        /// </summary>
        static Service()
        {
            m_htCallData = new Hashtable();
            m_htStringAllocations = Hashtable.Synchronized(new Hashtable());
            m_htMemAllocations = Hashtable.Synchronized(new Hashtable());
            m_htCallback = new Hashtable();
            m_propertyTable = new Hashtable();
            m_computernameHandleTable = Hashtable.Synchronized(new Hashtable());
            m_incomingDataQueue = new Queue<OutDataStructWarrper>();
            m_responseQueueSyncObject = new object();
            m_callBackType = HandlingIncomingData;

            m_logSyncObject = new object();

            m_propertySyncObject = new object();
            m_piQueue = new Queue<PIData>();
            m_piSyncObject = new object();
            m_piThreadRunning = false;
            m_shuttingDownStarted = false;
            m_htDigDeeperJobHandleTable = new Hashtable();


            // Any failure inside is logged and swallowed, so startup continues even when the
            // directory's ACL cannot be changed.
            ChangePerissionForCurDir();

            Startup();

            // An empty name maps to LOCALHOST, so this fills the local cache entry. The reply
            // arrives asynchronously and HandlePropertyCallBack stores it.
            InitProperty("");
        }

        /// <summary>
        /// Grants the current Windows user change-permissions, write-data and write rights on the
        /// process's current directory, by editing its DACL in memory and then writing it back.
        /// </summary>
        private static void ChangePerissionForCurDir()
        {
            try
            {
                // Create a temporary .NET directory object
                var dirinfo = new System.IO.DirectoryInfo(System.IO.Directory.GetCurrentDirectory());
                // Obtain the directory's access control list (ACL)
                var dirsec = dirinfo.GetAccessControl();
                // The managed rule-editing methods refuse a DACL whose entries are out of
                // canonical order, so the entries are reordered first. This only changes the
                // in-memory security object until SetAccessControl writes it back.
                CanonicalizeDacl(dirsec);
                // Add a new access control rule appending it to existing ACL
                var currentUser = System.Security.Principal.WindowsIdentity.GetCurrent();
                // Either null check ends the method quietly, with the directory left unchanged.
                if (currentUser == null)
                    return;

                var principal = currentUser.User;
                if (principal == null)
                    return;

                // Each AddAccessRule edits only the in-memory descriptor. Nothing on disk changes
                // until SetAccessControl, so a failure before that point leaves the directory as
                // it was.
                dirsec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(principal, System.Security.AccessControl.FileSystemRights.ChangePermissions, System.Security.AccessControl.AccessControlType.Allow));
                dirsec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(principal, System.Security.AccessControl.FileSystemRights.WriteData, System.Security.AccessControl.AccessControlType.Allow));
                dirsec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(principal, System.Security.AccessControl.FileSystemRights.Write, System.Security.AccessControl.AccessControlType.Allow));
                // Set the access control actions for a specified
                // directory based on the modified ACL object
                dirinfo.SetAccessControl(dirsec);
            }
            catch (Exception ex)
            {
                // Every exception ends up here, including access denied when the user may not
                // change the ACL. The caller receives no signal either way.
                Priritix.Logging.LogHelper.Log(ex, ex.Message);
            }
        }

        // Taken from http://support.microsoft.com/kb/926255
        private static void CanonicalizeDacl(System.Security.AccessControl.NativeObjectSecurity objectSecurity)
        {
            // A null argument throws before anything is read. An already canonical DACL returns on
            // the next check with no change.
            if (objectSecurity == null)
                throw new ArgumentNullException("objectSecurity");

            if (objectSecurity.AreAccessRulesCanonical)
                return;

            // A canonical DACL is defined to be either empty or made up of one or
            // more blocks sorted in the following order:
            //     1. Access-denied on the object
            //     2. Access-denied on a child or property
            //     3. Access-allowed on the object
            //     4. Access-allowed on a child or property
            // Any explicit ACEs must be stored before any inherited ACEs.

            // Recreate the Dacl, bucket sorting the explicit ACEs in the order required.
            // The inherited ACEs keep their order and are placed last.

            RawSecurityDescriptor descriptor = new RawSecurityDescriptor(objectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access));

            // One bucket per ACE kind. An entry of any other type matches none of the branches
            // below and lands in no bucket.
            List<CommonAce> aceDeniedExplicit = new List<CommonAce>();
            List<CommonAce> aceDeniedObject = new List<CommonAce>();
            List<CommonAce> aceInherited = new List<CommonAce>();
            List<CommonAce> aceAllowedExplicit = new List<CommonAce>();
            List<CommonAce> aceAllowedObject = new List<CommonAce>();

            // place the ACEs in their correct bucket
            foreach (CommonAce ace in descriptor.DiscretionaryAcl)
            {
                // Inherited entries keep their relative order whatever their type, because they
                // all go into one list that is appended last.
                if ((ace.AceFlags & AceFlags.Inherited) == AceFlags.Inherited)
                {
                    // Inherited ACE
                    aceInherited.Add(ace);
                }
                else
                {
                    // Explicit ACE
                    if(ace.AceType == AceType.AccessAllowed)
                        aceAllowedExplicit.Add(ace);
                    else if (ace.AceType == AceType.AccessDenied)
                        aceDeniedExplicit.Add(ace);
                    else if (ace.AceType == AceType.AccessAllowedObject)
                        aceAllowedObject.Add(ace);
                    else if (ace.AceType == AceType.AccessDeniedObject)
                        aceDeniedObject.Add(ace);
                }
            }
            
            // Reconstruct the DACL
            //----------------------------------------------------------
            int aceIndex = 0;
            // The new list starts empty with the old revision. The count argument is only a
            // capacity hint.
            var newDacl = new RawAcl(descriptor.DiscretionaryAcl.Revision, descriptor.DiscretionaryAcl.Count);
            // Buckets are written in this order: denied, denied-object, allowed, allowed-object,
            // inherited. aceIndex ends at the number of entries copied. For example, an ACL of
            // allow A, deny B, inherited C becomes deny B, allow A, inherited C, with aceIndex 3.
            aceDeniedExplicit.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            aceDeniedObject.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            aceAllowedExplicit.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            aceAllowedObject.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            aceInherited.ForEach(x => newDacl.InsertAce(aceIndex++, x));

            // If some entry fitted no bucket, aceIndex falls short of the original count and the
            // method returns without writing. An entry is therefore never dropped from the object.
            if ((aceIndex != descriptor.DiscretionaryAcl.Count))
            {
                return;
            }

            descriptor.DiscretionaryAcl = newDacl;

            // Only the access section is written back into the in-memory security object. Owner,
            // group and audit sections keep their existing values.
            objectSecurity.SetSecurityDescriptorSddlForm(descriptor.GetSddlForm(AccessControlSections.Access), AccessControlSections.Access);
        }
        /// <summary>
        /// Normalizes a machine name into the cache key used throughout this class. Null and empty
        /// become LOCALHOST, this machine's own name in any case becomes LOCALHOST, and anything
        /// else is uppercased. On a machine named pc1, null, "" and "Pc1" all give LOCALHOST, while
        /// "srv2" gives SRV2. A literal "localhost" is uppercased to the same LOCALHOST key.
        /// </summary>
        public static string GetComputerNameForProperty(string computerName)
        {
            string machineName = computerName;
            if (machineName == null)
            {
                machineName = "";
            }

            machineName = machineName.ToUpper();
            if (machineName == "" || machineName == Environment.GetEnvironmentVariable("COMPUTERNAME").ToUpper())
            {
                machineName = "LOCALHOST";
            }
            return machineName;
        }
        /// <summary>
        /// Returns a copy of the cached settings for a machine, creating an empty entry if none
        /// exists. The result can therefore have initialized 0 and empty lists. It neither waits
        /// for data nor requests it; InitProperty or StartGetPropertyCallType fills the entry.
        /// </summary>
        public static _PropertyInputData GetCurrentProperty(string computerName)
        {
            string machineName = GetComputerNameForProperty(computerName);

            _PropertyInputData result = new _PropertyInputData();
            result.initialized = 0;

            _PropertyInputData inputdata = null;
            if (m_propertyTable[machineName] != null)
            {
                inputdata = (_PropertyInputData)m_propertyTable[machineName];
            }
            else
            {
                inputdata = new _PropertyInputData();
                inputdata.initialized = 0;
                m_propertyTable[machineName] = inputdata;
            }

            // Fields are copied under the same lock SaveProperties takes, so a reply being stored
            // cannot leave this copy half old and half new.
            lock (m_propertySyncObject)
            {
                result.initialized = inputdata.initialized;
                result.computerName = inputdata.computerName;

                result.EnableAllDrives = inputdata.EnableAllDrives;
                result.AutoCommonBinRatio = inputdata.AutoCommonBinRatio;
                result.AutoCommonBinVolumeSize = inputdata.AutoCommonBinVolumeSize;
                result.AutoPurge = inputdata.AutoPurge;
                result.AutoSizeRecoveryBin = inputdata.AutoSizeRecoveryBin;
                result.NumOfAvailableVersions = inputdata.NumOfAvailableVersions;

                // The lists are rebuilt rather than shared, so callers can change the returned
                // lists without touching the cache. A null cached list comes back as an empty one.
                result.AvailableFileVersionList = new List<string>();
                if (inputdata.AvailableFileVersionList != null)
                {
                    foreach (string str in inputdata.AvailableFileVersionList)
                    {
                        result.AvailableFileVersionList.Add(str);
                    }
                }

                result.BinFullWarning = inputdata.BinFullWarning;
                result.CommonBinPath = inputdata.CommonBinPath;
                result.CommonBinPurgeTimePeriod = inputdata.CommonBinPurgeTimePeriod;
                result.CommonBinTimedPurge = inputdata.CommonBinTimedPurge;
                result.CommonRecoverBin = inputdata.CommonRecoverBin;
                result.ConfirmDeletetion = inputdata.ConfirmDeletetion;
                result.DisableWhenFull = inputdata.DisableWhenFull;
                result.DoNotSaveZeroLengthFiles = inputdata.DoNotSaveZeroLengthFiles;
                result.EnableBinVirusProtection = inputdata.EnableBinVirusProtection;
                result.EnableFileVersionLimit = inputdata.EnableFileVersionLimit;
                result.FixedSizeCommonBinRatio = inputdata.FixedSizeCommonBinRatio;
                result.FixedSizeCommonBinVolumeSize = inputdata.FixedSizeCommonBinVolumeSize;
                result.NumOfDrives = inputdata.NumOfDrives;

                result.IndividualDriveSettings = new List<_DriveSettingsInputData>();
                // The loop runs NumOfDrives times and indexes IndividualDriveSettings directly. It
                // relies on the cached list holding at least that many entries, while
                // SaveProperties sizes that list from the drive string rather than from
                // NumOfDrives.
                for (int i = 0; i < inputdata.NumOfDrives; i++)
                {
                    _DriveSettingsInputData setting = new _DriveSettingsInputData();
                    setting.AutoWipeFreeSpace = inputdata.IndividualDriveSettings[i].AutoWipeFreeSpace;
                    setting.DriveLabel = inputdata.IndividualDriveSettings[i].DriveLabel;
                    setting.EnableDeletedFromMac = inputdata.IndividualDriveSettings[i].EnableDeletedFromMac;
                    setting.EnableRecoveryBin = inputdata.IndividualDriveSettings[i].EnableRecoveryBin;
                    setting.EnableSecureDelete = inputdata.IndividualDriveSettings[i].EnableSecureDelete;
                    setting.EnableTimedPurge = inputdata.IndividualDriveSettings[i].EnableTimedPurge;
                    setting.PercentOfFreeSpace = inputdata.IndividualDriveSettings[i].PercentOfFreeSpace;
                    setting.PercentOfTotalDisk = inputdata.IndividualDriveSettings[i].PercentOfTotalDisk;
                    setting.TimedPurgePeriod = inputdata.IndividualDriveSettings[i].TimedPurgePeriod;
                    setting.VolumeFreeSpaceSize = inputdata.IndividualDriveSettings[i].VolumeFreeSpaceSize;
                    setting.VolumeTotalSize = inputdata.IndividualDriveSettings[i].VolumeTotalSize;
                    result.IndividualDriveSettings.Add(setting);
                }

                result.NumOfFileVersion = inputdata.NumOfFileVersion;
                result.NumOfSavedVersions = inputdata.NumOfSavedVersions;
                result.SavedFileVersionsList = new List<string>();
                if (inputdata.SavedFileVersionsList != null)
                {
                    foreach (string str in inputdata.SavedFileVersionsList)
                    {
                        result.SavedFileVersionsList.Add(str);
                    }
                }
                result.SaveFileVersions = inputdata.SaveFileVersions;
                result.SecureDeleteBin = inputdata.SecureDeleteBin;
                result.SecureDeleteMachine = inputdata.SecureDeleteMachine;
            }
            return result;
        }

        /// <summary>
        /// Returns the COMPUTERNAME variable exactly as the system reports it. It does not apply
        /// the uppercasing or the LOCALHOST mapping that cache keys get.
        /// </summary>
        public static string GetLocalHost()
        {
            return Environment.GetEnvironmentVariable("COMPUTERNAME");
        }

        /// <summary>
        /// Makes sure a cache entry exists for the machine and, while it is unfilled, starts a
        /// property request whose reply HandlePropertyCallBack caches. It returns at once, and the
        /// entry becomes initialized only when the reply arrives.
        /// </summary>
        public static void InitProperty(string computerName)
        {
            string machineName = GetComputerNameForProperty(computerName);

            _PropertyInputData inputdata = null;
            if (m_propertyTable[machineName] != null)
            {
                inputdata = (_PropertyInputData)m_propertyTable[machineName];
            }
            else
            {
                inputdata = new _PropertyInputData();
                m_propertyTable[machineName] = inputdata;
                inputdata.initialized = 0;
            }


            // The caller's computerName is passed on, not machineName. StartGetPropertyCallType
            // normalizes it again for routing and for the cache key.
            if (inputdata.initialized == 0)
                StartGetPropertyCallType( computerName, new HandleCallBackData(HandlePropertyCallBack) );
        }
        /// <summary>
        /// Sends a machine's cached settings to the engine after they were changed through
        /// StartSetPropertyCallType. An existing entry that is clean, or that carries an error
        /// code, is skipped. A machine with no entry at all is still sent whatever _GetProperties
        /// builds for it.
        /// </summary>
        public static void ApplySettings(string computerName)
        {
            string machineName = GetComputerNameForProperty(computerName);

            _PropertyInputData inputdata = null;
            if (m_propertyTable[machineName] != null)
            {
                inputdata = (_PropertyInputData)m_propertyTable[machineName];
                if (false == inputdata.isDirty || inputdata.errorCode != 0)
                    return;
            }

            Guid guid = Guid.NewGuid();
            // _GetProperties turns the cache entry back into the flat PropertyInputData form.
            // Lists are joined with '|' and drive settings are concatenated from their ToString
            // values.
            PropertyInputData data = _GetProperties(guid, computerName);
            // Storing the same data with isDirty false clears the dirty flag before the request
            // goes out. A second ApplySettings call then does nothing until the settings change
            // again.
            SaveProperties(data, false, 0);
            // The same Guid owns the buffers made for this request, and _StartSetPropertyCallType
            // frees them in its finally block once the request is handed over. A failed reply is
            // recorded on the entry by HandleSetPropertyCallBack.
            _StartSetPropertyCallType(guid, data, HandleSetPropertyCallBack);
        }
        /// <summary>
        /// Queues a push-install job, starts a worker if none is running, and returns the handle
        /// already stored in data; this method does not assign it. The install runs on the worker
        /// thread, and results arrive through data.callBack.
        /// </summary>
        public static int AddPushinstallWorkItem(PIData data)
        {
            lock (m_piSyncObject)
            {
                m_piQueue.Enqueue(data);
                if (!m_piThreadRunning)
                {
                    // If two jobs are added before the first worker has raised the flag, a second
                    // thread is started as well. That thread finds the flag set at its first check
                    // and exits.
                    Thread th = new Thread(PushinstallThreadProc);
                    th.Start();
                }

                return data.installHandle;
            }
        }

        /// <summary>
        /// Marks every queued job with the given handle as cancelled. The worker later dequeues
        /// such jobs and skips them without calling their callback. A job the worker has already
        /// taken is not affected.
        /// </summary>
        public static void CancelPushinstall(int handle)
        {
            lock (m_piSyncObject)
            {
                // Rotates the queue once around: each item is taken from the front and put back at
                // the end, so after Count steps the order is unchanged. For example, [A, B, C]
                // with B matching ends as [A, B (cancelled), C]. Count stays constant because each
                // step removes one item and adds one.
                for (int i = 0; i < m_piQueue.Count; ++i)
                {
                    PIData temp = m_piQueue.Dequeue();
                    if (temp.installHandle == handle)
                    {
                        temp.bCancelled = true;
                    }
                    m_piQueue.Enqueue(temp);
                }
            }
        }
        /// <summary>
        /// Worker loop for push installs. It takes jobs one at a time under m_piSyncObject and runs
        /// each outside the lock, so new jobs can be queued or cancelled while an install is in
        /// progress.
        /// </summary>
        public static void PushinstallThreadProc()
        {
            int iResult;

            lock (m_piSyncObject)
            {
                // A second worker started in a race returns here, so only one drains the queue.
                if (m_piThreadRunning)
                    return;
                m_piThreadRunning = true;
            }

            try
            {
                while (true)
                {
                    PIData data = null;
                    lock (m_piSyncObject)
                    {
                        // The flag is cleared under the same lock AddPushinstallWorkItem takes, so
                        // an item queued after this check always starts a new worker.
                        if (m_piQueue.Count == 0)
                        {
                            m_piThreadRunning = false;
                            break;
                        }
                        data = m_piQueue.Dequeue();
                    }

                    if (!data.bCancelled)
                    {
                        // The remote install runs synchronously on this worker, so jobs behind it
                        // wait until it returns.
                        iResult = API.Proxy.RemoteInstallEx(

                            data.computerName,

                            data.domainName,
                            data.userName,
                            data.pwd,

                            data.sourceDir,
                            data.installDir,
                            data.action);
                        // The integer result is cast to InstallResults unchanged. A value with no
                        // matching member is kept as a plain number in the enum.
                        data.result = (InstallResults)iResult;
                        // The callback runs on the worker thread, outside the lock, so it can
                        // queue or cancel jobs without blocking.
                        if (data.callBack != null)
                            data.callBack(data);
                    }
                } // while
            }
            catch
            {
                // Cleared when an install or a callback throws, so the next AddPushinstallWorkItem
                // still starts a new worker.
                lock (m_piSyncObject)
                    m_piThreadRunning = false;
                // The exception is rethrown after the flag is cleared, so it escapes the thread
                // procedure unhandled. Jobs still queued wait for the next AddPushinstallWorkItem
                // to start a worker.
                throw;
            }
        }

        /// <summary>
        /// Entry point the native side calls through m_callBackType for every reply. The pointed-to
        /// OutDataStruct is first copied into a managed value, and then the switch routes it by
        /// call number. A handle's callback stays registered across replies with bComplete 0 and is
        /// dropped after the first reply with bComplete 1. Unknown call numbers reach no handler,
        /// but their handle is still removed when complete.
        /// </summary>
        protected static void HandlingIncomingData(IntPtr data)
        {
            OutDataStruct datastruct = (OutDataStruct)Marshal.PtrToStructure(data, typeof(OutDataStruct));
            Log(((CallType)datastruct.uiCallNumber).ToString() + ": " + datastruct.uiOperationHandle + " request coming back!");

            // Most cases end in HandleMostCallType, which calls the registered callback. Some
            // handlers are shared: SetApplicationExtensionListCallType goes to the
            // AddApplicationExtensions handler, and GetApplicationStatistics to the
            // GetApplicationExtensionList handler. CtlStartManualWipeCallType reaches
            // HandleWipeFreeSpaceCallType.
            switch ((CallType)datastruct.uiCallNumber)
            {
                case CallType.CtlCancelManualWipeCallType:
                    HandleCtlCancelManualWipeCallType(datastruct);
                    break;
                case CallType.CtlGetWipeProgCallType:
                    HandleCtlGetWipeProgCallType(datastruct);
                    break;
                case CallType.CtlGetWipeStatusCallType:
                    HandleCtlGetWipeStatusCallType(datastruct);
                    break;
                case CallType.CtlStartManualWipeCallType:
                    HandleWipeFreeSpaceCallType(datastruct);
                    break;
                case CallType.DeleteAllFileCallType:
                    HandleDeleteAllFileCallType(datastruct);
                    break;
                case CallType.DeleteDirectoryCallType:
                    HandleDeleteDirectoryCallType(datastruct);
                    break;
                case CallType.DeleteFileCallType:
                    HandleDeleteFileCallType(datastruct);
                    break;
                case CallType.GetCommonBinCallType:
                    HandleGetCommonBinCallType(datastruct);
                    break;
                case CallType.GetCurrentExclusionListCallType:
                    HandleGetCurrentExclusionListCallType(datastruct);
                    break;
                case CallType.GetCurrentPropertiesCallType:
                    HandleGetPropertyCallType(datastruct);
                    break;
                case CallType.GetDirectoryListCallType:
                    HandleGetDirectoryListCallType(datastruct);
                    break;
                case CallType.GetFileExtensionCallType:
                    HandleGetFileExtensionCallType(datastruct);
                    break;
                case CallType.GetLBDirectoryListCallType:
                    HandleGetLBDirectoryListCallType(datastruct);
                    break;
                case CallType.GetLBFileListCallType:
                    HandleGetLBFileListCallType(datastruct);
                    break;
                case CallType.GetVolumeListCallType:
                    HandleGetVolumeListCallType(datastruct);
                    break;
                case CallType.RecoverDirectoryCallType:
                    HandleRecoverDirectoryCallType(datastruct);
                    break;
                case CallType.RefreshCallType:
                    HandleRefreshCallType(datastruct);
                    break;
                case CallType.RescueFileCallType:
                    HandleRescueFileCallType(datastruct);
                    break;
                case CallType.SearchBinCallType:
                    HandleSearchBinCallType(datastruct);
                    break;
                case CallType.SearchDeletedFileCallType:
                    HandleSearchDeletedFileCallType(datastruct);
                    break;
                case CallType.SearchRecoverFileCallType:
                    HandleSearchRecoverFileCallType(datastruct);
                    break;
                case CallType.SetFileExtensionCallType:
                    HandleSetFileExtensionCallType(datastruct);
                    break;
                case CallType.SetNewExclusionListCallType:
                    HandleSetNewExclusionListCallType(datastruct);
                    break;
                case CallType.SetNewPropertiesCallType:
                    HandleSetNewPropertiesCallType(datastruct);
                    break;
                case CallType.UEDialogBoxUpCallType:
                    HandleUEDialogBoxUpCallType(datastruct);
                    break;
                case CallType.UEEngineShutdownCallType:
                    HandleUEEngineShutdownCallType(datastruct);
                    break;
                case CallType.UEGetFileSystemCallType:
                    HandleUEGetFileSystemCallType(datastruct);
                    break;
                case CallType.UEGetDeletedFilesCallType:
                    HandleUEGetDeletedFilesCallType(datastruct);
                    break;
                case CallType.UEInsufficientPrivCallType:
                    HandleUEInsufficientPrivCallType(datastruct);
                    break;
                case CallType.UENoFreeSpaceCallType:
                    HandleUENoFreeSpaceCallType(datastruct);
                    break;
                case CallType.UEPartUndeleteAttribFailCallType:
                    HandleUEPartUndeleteAttribFailCallType(datastruct);
                    break;
                case CallType.UEPartUndeletedCallType:
                    HandleUEPartUndeletedCallType(datastruct);
                    break;
                case CallType.UERecordUnavailableCallType:
                    HandleUERecordUnavailableCallType(datastruct);
                    break;
                case CallType.UEUndeletedAttribFailCallType:
                    HandleUEUndeletedAttribFailCallType(datastruct);
                    break;
                case CallType.UEUndeletedCallType:
                    HandleUEUndeletedCallType(datastruct);
                    break;
                case CallType.UEUndeleteFilesCallType:
                    HandleUEUndeleteFilesCallType(datastruct);
                    break;
                case CallType.VerifyPathCallType:
                    HandleVerifyPathCallType(datastruct);
                    break;
                case CallType.GetLicenseDataCallType:
                    HandleGetLicensingInfoCallType(datastruct);
                    break;
                case CallType.GetRecoveryBinListCallType:
                    HandleGetRecoveryBinListCallType(datastruct);
                    break;
                case CallType.GetConnectedRemoteSharesCallType:
                    HandleGetConnectedRemoteSharesCallType(datastruct);
                    break;
                case CallType.ReconnectRemoteShareCallType:
                    HandleReconnectRemoteShareCallType(datastruct);
                    break;
                case CallType.CreateNewRemoteShareCallType:
                    HandleCreateNewRemoteShareCallType(datastruct);
                    break;
                case CallType.DisconnectRemoteShareCallType:
                    HandleDisconnectRemoteShareCallType(datastruct);
                    break;
                case CallType.GetFileVersionsCallType:
                    HandleGetVersionHostoryCallType(datastruct);
                    break;
                case CallType.AddApplicationExtensions:
                case CallType.SetApplicationExtensionListCallType:
                    HandleAddApplicationExtensions(datastruct);
                    break;
                case CallType.GetApplicationExtensionList:
                    HandleGetApplicationExtensionList(datastruct);
                    break;
                case CallType.GetApplicationStatistics:
                    HandleGetApplicationExtensionList(datastruct);
                    break;
                case CallType.GetVolumeInfoListCallType:
                    HandleGetVolumeInfoListCallType(datastruct);
                    break;
                case CallType.ConnectRemoteMachineCallType:
                    HandleConnectRemoteMachineCallType(datastruct);
                    break;
            }

            // Removal follows the handler, so the callback sees the final reply before its handle
            // is forgotten. Any later reply for that handle finds no callback.
            if (datastruct.bComplete == 1)
                RemoveOperationHandle(datastruct.uiOperationHandle);
        }

        /// <summary>
        /// Fills the header every request carries: a fresh operation handle, the native function
        /// pointer for replies and the call number, with no input and a count of zero. Callers set
        /// input and uiCntStruct afterwards. They copy the struct to native memory only after that,
        /// because StructureToPtr copies the field values present at that moment.
        /// </summary>
        static InputDataStruct GetStartInputStruct(CallType callType)
        {
            InputDataStruct structInput = new InputDataStruct();
            structInput.uiOperationHandle = GetOperationHandle();
            // Every call builds a pointer for the same static delegate, so every request points
            // back to HandlingIncomingData.
            structInput.callBack = Marshal.GetFunctionPointerForDelegate(m_callBackType);
            structInput.uiCallNumber = (uint)callType;
            structInput.uiCntStruct = 0;
            return structInput;
        }

        /// <summary>
        /// Sends a refresh request with no input and no callback. Because nothing is registered for
        /// the handle, no caller is told of the reply. The header lives in memory owned by guid and
        /// is freed as soon as StartOperation returns.
        /// </summary>
        public static uint StartRefreshCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.RefreshCallType);

                // AllocHGlobal memory is uninitialized, so StructureToPtr is called with
                // fDeleteOld false: there is no earlier content to release.
                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                // Every Start method ends this way. All blocks and strings made under the Guid are
                // freed once StartOperation has returned, so the pointers passed to native code
                // are valid only during that call.
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Sends several rescue requests as one operation. The structures are packed end to end
        /// into one block, and uiCntStruct holds how many there are. Every item goes to the machine
        /// named by the first item's ComputerName.
        /// </summary>
        public static uint StartRescueFileList(List<RestoreFileInputData> inputParams, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.RescueFileCallType);

                uint count = (uint)inputParams.Count;
                // The block size is count times one element's marshalled size. For 3 items of 520
                // bytes each the block is 1560 bytes, and the items start at offsets 0, 520 and
                // 1040.
                structInput.input = AllocMemory(guid, (int)count * Marshal.SizeOf(typeof(RestoreFileInputData)));
                structInput.uiCntStruct = count;

                IntPtr ptr = structInput.input;
                for (int i = 0; i < count; ++i)
                {
                    Marshal.StructureToPtr(inputParams[i], ptr, false);
                    // Advancing through ToInt64 keeps the pointer arithmetic correct for addresses
                    // above 2 GB in a 64-bit process.
                    ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(RestoreFileInputData)));
                }

                // The callback is registered before the request is sent, so a reply that arrives
                // during StartOperation already finds it.
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr structptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, structptr, false);
                // An empty list fails here because inputParams[0] throws
                // ArgumentOutOfRangeException. The finally block still frees the buffers.
                Proxy.StartOperation(structptr, inputParams[0].ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Recover a single file from the deleted file list(managed mode)
        /// </summary>
        /// <param name="inputParam">Information to rescue a file</param>
        /// <param name="callBack">Callback handler</param>
        /// <returns>An operation handle</returns>
        public static uint StartRescueFileCallType(RestoreFileInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.RescueFileCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(RestoreFileInputData)));
                // The single-item layout matches StartRescueFileList with one element, so the
                // native side sees the same call number with uiCntStruct 1.
                structInput.uiCntStruct = 1;
                Marshal.StructureToPtr(inputParam, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Recover a single file from the unallocated space(unmanaged mode)
        /// </summary>
        /// <param name="inputParam">Information to recover a file</param>
        /// <param name="callBack">Callback handler</param>
        /// <returns>An operation handle</returns>
        public static uint StartUEUndeleteFilesCallType(RestoreFileFromFreeSpaceInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();
            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEUndeleteFilesCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(RestoreFileFromFreeSpaceInputData)));
                structInput.uiCntStruct = 1;
                Marshal.StructureToPtr(inputParam, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                // Routing uses inputParam.ComputerName, and the same value also travels inside the
                // marshalled input structure.
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Deletes one recovery-bin directory on the machine named in inputParam. Replies reach the
        /// callback through HandleDeleteDirectoryCallType until one arrives marked complete.
        /// </summary>
        public static uint StartDeleteDirectoryCallType(DeleteRecoveryBinDirectoryInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.DeleteDirectoryCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(DeleteRecoveryBinDirectoryInputData)));
                structInput.uiCntStruct = 1;
                Marshal.StructureToPtr(inputParam, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Single-file form of StartDeleteFileList: one structure, a count of 1, routed by the
        /// structure's ComputerName.
        /// </summary>
        public static uint StartDeleteFileCallType(DeleteRecoveryBinFileInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.DeleteFileCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(DeleteRecoveryBinFileInputData)));
                structInput.uiCntStruct = 1;
                Marshal.StructureToPtr(inputParam, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Uses the same packing as StartRescueFileList, with DeleteRecoveryBinFileInputData
        /// elements and DeleteFileCallType. The first item again chooses the machine, and an empty
        /// list throws at inputParams[0].
        /// </summary>
        public static uint StartDeleteFileList(List<DeleteRecoveryBinFileInputData> inputParams, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.DeleteFileCallType);

                uint count = (uint)inputParams.Count;
                structInput.input = AllocMemory(guid, (int)count * Marshal.SizeOf(typeof(DeleteRecoveryBinFileInputData)));
                structInput.uiCntStruct = count;

                IntPtr ptr = structInput.input;
                for (int i = 0; i < count; ++i)
                {
                    Marshal.StructureToPtr(inputParams[i], ptr, false);
                    ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(DeleteRecoveryBinFileInputData)));
                }

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr structptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, structptr, false);
                Proxy.StartOperation(structptr, inputParams[0].ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Header-only request with no callback and a null machine name.
        /// StartEmptyRecycleBinCallType sends the same call type with a machine name and a
        /// callback.
        /// </summary>
        public static uint StartDeleteAllFileCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.DeleteAllFileCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Header-only form that carries no settings. The form that carries a PropertyInputData is
        /// _StartSetPropertyCallType.
        /// </summary>
        public static uint StartSetNewPropertiesCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.SetNewPropertiesCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Header-only property request with no callback and no machine record. Its reply still
        /// passes through HandleGetPropertyCallType, so a successful one is cached under LOCALHOST,
        /// the default key when no name was recorded for the handle.
        /// </summary>
        public static uint StartGetCurrentPropertiesCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.GetCurrentPropertiesCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Null becomes an empty string. That value is sent unchanged, both as the BSTR input and
        /// as the routing name, without the LOCALHOST mapping that StartGetFileExtensionCallType
        /// applies.
        /// </summary>
        public static uint StartGetCurrentExclusionListCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                if (computerName == null)
                    computerName = "";
                InputDataStruct structInput = GetStartInputStruct(CallType.GetCurrentExclusionListCallType);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                // The BSTR is tracked under guid beside the header block, so the single FreeMemory
                // call in finally releases both.
                structInput.input = AllocMemoryForBSTR(guid, computerName);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, computerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// The Guid comes from the caller, so anything the caller already allocated under it is
        /// freed together with this request's blocks when the method returns. That includes string
        /// lists built by GetStringList and placed inside inputParam. The caller must not use those
        /// pointers afterwards.
        /// </summary>
        public static uint StartSetNewExclusionListCallType(Guid guid, ExclusionListInputData inputParam, HandleCallBackData callBack)
        {
            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.SetNewExclusionListCallType);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(ExclusionListInputData)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Lists a directory on the machine named in dirListInput. The callback is called once per
        /// reply until one arrives with bComplete 1.
        /// </summary>
        public static uint StartGetDirectoryListCallType(GetDirectoryListInputData dirListInput, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.GetDirectoryListCallType);

                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(GetDirectoryListInputData)));
                Marshal.StructureToPtr(dirListInput, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, dirListInput.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Takes the same input type as StartGetDirectoryListCallType but is sent under
        /// GetLBFileListCallType. Replies reach the callback through HandleGetLBFileListCallType.
        /// </summary>
        public static uint StartGetLBFileListCallType(GetDirectoryListInputData dirListInput, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.GetLBFileListCallType);

                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(GetDirectoryListInputData)));
                Marshal.StructureToPtr(dirListInput, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, dirListInput.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Same input and flow as the two methods above, sent under GetLBDirectoryListCallType.
        /// </summary>
        public static uint StartGetLBDirectoryListCallType(GetDirectoryListInputData dirListInput, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.GetLBDirectoryListCallType);

                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(GetDirectoryListInputData)));
                Marshal.StructureToPtr(dirListInput, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, dirListInput.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Overload with no input, no callback and a null machine name. The overload taking
        /// DeleteRecoveryBinDirectoryInputData names the directory and registers a callback for
        /// replies.
        /// </summary>
        public static uint StartDeleteDirectoryCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.DeleteDirectoryCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Restores a directory on the machine named in inputParam, with replies going to the
        /// callback through HandleRecoverDirectoryCallType.
        /// </summary>
        public static uint StartRecoverDirectoryCallType(RestoreDirectoryInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.RecoverDirectoryCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(RestoreDirectoryInputData)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Null is sent as an empty string, both in the BSTR input and as the routing name. The
        /// name is not mapped to LOCALHOST here.
        /// </summary>
        public static uint StartGetVolumeListCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                if (computerName == null)
                    computerName = "";
                InputDataStruct structInput = GetStartInputStruct(CallType.GetVolumeListCallType);
                structInput.input = AllocMemoryForBSTR(guid, computerName);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, computerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// The filter is marshalled as given, and its ComputerName picks the target machine.
        /// Results come back to the callback through HandleSearchBinCallType.
        /// </summary>
        public static uint StartSearchBinCallType(GetDeletedFileListInputData filter, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.SearchBinCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(GetDeletedFileListInputData)));
                Marshal.StructureToPtr(filter, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, filter.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Takes a caller-supplied Guid, so all memory under it is freed on return. That includes
        /// any unmanaged data the caller placed inside filter beforehand.
        /// </summary>
        public static uint StartUEGetDeletedFilesCallType(Guid guid, SearchFreeSpaceInputData filter, HandleCallBackData callBack)
        {
            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEGetDeletedFilesCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(SearchFreeSpaceInputData)));
                Marshal.StructureToPtr(filter, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, filter.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only search request: no filter, no callback and a null machine name.
        /// StartSearchBinCallType is the form that carries a filter and a callback.
        /// </summary>
        public static uint StartSearchDeletedFileCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.SearchDeletedFileCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request routed with a null machine name. With no callback registered, its
        /// replies notify no caller.
        /// </summary>
        public static uint StartSearchRecoverFileCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.SearchRecoverFileCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Overload without input or callback. The overload taking GetDirectoryListInputData names
        /// the directory and the machine.
        /// </summary>
        public static uint StartGetLBFileListCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.GetLBFileListCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request. No path is attached and no callback registered, so the caller gets
        /// only the handle.
        /// </summary>
        public static uint StartVerifyPathCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.VerifyPathCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        public static uint StartGetFileExtensionCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                string machineName = GetComputerNameForProperty(computerName);

                InputDataStruct structInput = GetStartInputStruct(CallType.GetFileExtensionCallType);
                structInput.input = AllocMemoryForBSTR(guid, machineName);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, machineName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        public static uint StartSetFileExtensionCallType(Guid guid, SetFileExtensionInputData inputParam, HandleCallBackData callBack)
        {
            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.SetFileExtensionCallType);

                structInput.input = AllocMemory(guid, Marshal.SizeOf(inputParam));

                Marshal.StructureToPtr(inputParam, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Overload with no input. The overload taking RestoreFileFromFreeSpaceInputData carries
        /// the file to recover and a callback.
        /// </summary>
        public static uint StartUEUndeleteFilesCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEUndeleteFilesCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Sends the engine-shutdown call with no input, no callback and a null machine name.
        /// </summary>
        public static uint StartUEEngineShutdownCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEEngineShutdownCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request for this call type. Like the others of its kind, it registers no
        /// callback and routes with a null machine name.
        /// </summary>
        public static uint StartUEUndeletedCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEUndeletedCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Header-only request: no input, no callback, null machine name.
        /// </summary>
        public static uint StartUEPartUndeletedCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEPartUndeletedCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request. Its reply passes through HandleUERecordUnavailableCallType but
        /// finds no callback to call.
        /// </summary>
        public static uint StartUERecordUnavailableCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UERecordUnavailableCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request: no input, no callback, null machine name.
        /// </summary>
        public static uint StartUEInsufficientPrivCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEInsufficientPrivCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            } 
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request. Any reply passes through HandleUEUndeletedAttribFailCallType and
        /// finds no callback.
        /// </summary>
        public static uint StartUEUndeletedAttribFailCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEUndeletedAttribFailCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request: no input, no callback, null machine name.
        /// </summary>
        public static uint StartUEPartUndeleteAttribFailCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEPartUndeleteAttribFailCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request. Any reply passes through HandleUENoFreeSpaceCallType and finds no
        /// callback.
        /// </summary>
        public static uint StartUENoFreeSpaceCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UENoFreeSpaceCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request: no input, no callback, null machine name.
        /// </summary>
        public static uint StartUEDialogBoxUpCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEDialogBoxUpCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Header-only request. Any reply passes through HandleUEGetFileSystemCallType and finds no
        /// callback.
        /// </summary>
        public static uint StartUEGetFileSystemCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.UEGetFileSystemCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// The name is normalized first, so null, empty or this machine's name become LOCALHOST and
        /// other names are uppercased. That key is both the BSTR input and the routing name.
        /// </summary>
        public static uint StartCtlGetWipeProgCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                string machineName = GetComputerNameForProperty(computerName);

                InputDataStruct structInput = GetStartInputStruct(CallType.CtlGetWipeProgCallType);

                structInput.input = AllocMemoryForBSTR(guid, machineName);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, machineName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only status request with no callback, routed with a null machine name.
        /// </summary>
        public static uint StartCtlGetWipeStatusCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.CtlGetWipeStatusCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only start with no settings and no callback. StartWipeFreeSpaceCallType sends the
        /// same call type with a WipeFreeSpaceInputData and a callback.
        /// </summary>
        public static uint StartCtlStartManualWipeCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.CtlStartManualWipeCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Cancels a wipe on the machine named in inputParam. Replies reach the callback through
        /// HandleCtlCancelManualWipeCallType.
        /// </summary>
        public static uint StartCtlCancelManualWipeCallType(WipeFreeSpaceCancelInput inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.CtlCancelManualWipeCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(WipeFreeSpaceCancelInput)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Header-only request with no callback, routed with a null machine name.
        /// </summary>
        public static uint StartGetCommonBinCallType()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.GetCommonBinCallType);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Like StartCtlGetWipeProgCallType, this normalizes the name, so a null or local name is
        /// both sent and routed as LOCALHOST.
        /// </summary>
        public static uint StartGetLicensingInfoCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                string machineName = GetComputerNameForProperty(computerName);

                InputDataStruct structInput = GetStartInputStruct(CallType.GetLicenseDataCallType);

                structInput.input = AllocMemoryForBSTR(guid, machineName);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, machineName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Null becomes an empty string, which is sent and routed without normalization.
        /// </summary>
        public static uint StartGetRecoveryBinListCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                if (computerName == null)
                    computerName = "";
                InputDataStruct structInput = GetStartInputStruct(CallType.GetRecoveryBinListCallType);
                structInput.input = AllocMemoryForBSTR(guid, computerName);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, computerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Null becomes an empty string, which is sent and routed without normalization.
        /// </summary>
        public static uint StartGetConnectedRemoteSharesCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                if (computerName == null)
                    computerName = "";
                InputDataStruct structInput = GetStartInputStruct(CallType.GetConnectedRemoteSharesCallType);
                structInput.input = AllocMemoryForBSTR(guid, computerName);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, computerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Routing uses the ComputerName inside inputParam. Replies reach the callback through
        /// HandleReconnectRemoteShareCallType.
        /// </summary>
        public static uint StartReconnectRemoteShareCallType(ReconnectRemoteShareInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.ReconnectRemoteShareCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(ReconnectRemoteShareInputData)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// The input structure is marshalled as usual, but routing is fixed to this machine: the
        /// name passed to StartOperation is always LOCALHOST, whatever inputParam holds.
        /// </summary>
        public static uint StartCreateNewRemoteShareCallType(CreateNewRemoteShareInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.CreateNewRemoteShareCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(CreateNewRemoteShareInputData)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, "LOCALHOST");
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Routing uses the ComputerName inside inputParam. Replies reach the callback through
        /// HandleDisconnectRemoteShareCallType.
        /// </summary>
        public static uint StartDisconnectRemoteShareCallType(DisconnectRemoteShareInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.DisconnectRemoteShareCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(DisconnectRemoteShareInputData)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Sends DeleteAllFileCallType with the machine name as a BSTR and a callback, so replies
        /// reach the callback through HandleDeleteAllFileCallType. Null is sent as an empty string.
        /// </summary>
        public static uint StartEmptyRecycleBinCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                if (computerName == null)
                    computerName = "";
                InputDataStruct structInput = GetStartInputStruct(CallType.DeleteAllFileCallType);
                structInput.input = AllocMemoryForBSTR(guid, computerName);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, computerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Routing uses the ComputerName inside inputParam. Replies reach the callback through
        /// HandleConnectRemoteMachineCallType.
        /// </summary>
        public static uint StartConnectRemoteMachineCallType(RemoteConnectInput inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.ConnectRemoteMachineCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(RemoteConnectInput)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Sent as CtlStartManualWipeCallType, so HandlingIncomingData routes its replies to
        /// HandleWipeFreeSpaceCallType and from there to the callback.
        /// </summary>
        public static uint StartWipeFreeSpaceCallType(WipeFreeSpaceInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.CtlStartManualWipeCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(WipeFreeSpaceInputData)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }
        /// <summary>
        /// Sent as GetApplicationStatistics, whose replies HandlingIncomingData passes to
        /// HandleGetApplicationExtensionList. Null is sent as an empty string.
        /// </summary>
        public static uint StartGetTopDocumentTypesCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                if (computerName == null)
                    computerName = "";
                InputDataStruct structInput = GetStartInputStruct(CallType.GetApplicationStatistics);
                structInput.input = AllocMemoryForBSTR(guid, computerName);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, computerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Records new settings for a machine without contacting it. The settings are written into
        /// the cache and marked dirty, and the callback is called synchronously on the caller's
        /// thread with bComplete 1 and errorCode 0. The method returns 0 in place of an operation
        /// handle.
        /// </summary>
        public static uint StartSetPropertyCallType(Guid guid, PropertyInputData inputParam, HandleCallBackData callBack)
        {
            try
            {
                string machineName = GetComputerNameForProperty(inputParam.computerName);

                // With isDirty true, SaveProperties stores the settings and leaves the entry
                // dirty, which is the condition ApplySettings checks before sending.
                SaveProperties(inputParam, true, 0);

                _PropertyInputData inputData = null;
                if (m_propertyTable[machineName] != null)
                {
                    inputData = (_PropertyInputData)m_propertyTable[machineName];
                    inputData.isDirty = true;
                }

                // The settings are only cached and marked dirty here; they are sent by ApplySettings.
                OutDataStruct result;
                result = new OutDataStruct();
                result.bComplete = 1;
                result.output = IntPtr.Zero;
                result.errorCode = 0;
                if (callBack != null)
                    callBack(result);

                return 0;
            }
            finally
            {
                // Frees everything the caller allocated under guid, even though this method itself
                // allocates nothing.
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Sends a full PropertyInputData to the engine under SetNewPropertiesCallType.
        /// ApplySettings calls it with HandleSetPropertyCallBack as the callback.
        /// </summary>
        public static uint _StartSetPropertyCallType(Guid guid, PropertyInputData inputParam, HandleCallBackData callBack)
        {
            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.SetNewPropertiesCallType);

                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(PropertyInputData)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);
                // Lets HandleSetPropertyCallBack record an error on this machine's cache entry.
                m_computernameHandleTable[structInput.uiOperationHandle] = GetComputerNameForProperty(inputParam.computerName);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.computerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Thread body used when the cache already holds a machine's settings. It calls the
        /// callback with a reply whose output is a freshly made BSTR rather than a
        /// PropertyInputData, and whose bComplete, errorCode and handle keep their defaults. The
        /// string is freed as soon as the callback returns.
        /// </summary>
        public static void GetPropertyProc(object callBack)
        {
            Guid guid = Guid.NewGuid();
            OutDataStruct result;
            result = new OutDataStruct();
            result.output = AllocMemoryForBSTR(guid, "property");
            if (callBack != null)
                ((HandleCallBackData)callBack)(result);

            FreeMemory(guid);
        }

        /// <summary>
        /// Always sends a property request, skipping both the cache check and the name record that
        /// StartGetPropertyCallType makes. Without a record, HandlePropertyCallBackNoRemoveHandle
        /// stores a successful reply under LOCALHOST, whatever machine was asked.
        /// </summary>
        public static uint StartGetPropertyCallTypeRaw(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                if (computerName == null)
                {
                    computerName = "";
                }

                string machineName = GetComputerNameForProperty(computerName);

                InputDataStruct structInput = GetStartInputStruct(CallType.GetCurrentPropertiesCallType);

                structInput.input = AllocMemoryForBSTR(guid, computerName);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, machineName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Requests a machine's settings, answering from the cache when it can. With an initialized
        /// entry, the callback runs on a new thread through GetPropertyProc and 0 is returned.
        /// Otherwise a request goes to the engine and its handle is returned, and
        /// HandlePropertyCallBackNoRemoveHandle caches the reply before the callback runs.
        /// </summary>
        static public uint StartGetPropertyCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                if (computerName == null)
                {
                    computerName = "";
                }

                string machineName = GetComputerNameForProperty(computerName);

                _PropertyInputData propInput = null;
                if (m_propertyTable[machineName] != null)
                {
                    propInput = (_PropertyInputData)m_propertyTable[machineName];
                    if (propInput.initialized == 1)
                    {
                        // For cached data the callback still runs on a separate thread, never on
                        // the calling one, and it receives no property payload; the cache entry
                        // itself holds the data.
                        Thread th = new Thread(GetPropertyProc);
                        th.Start(callBack);
                        return 0;
                    }

                    if (propInput.isDirty && 
                        propInput.NumOfAvailableVersions < 100000 && 
                        propInput.initialized == 1)
                    {
                        propInput.initialized = 0;
                        ApplySettings(computerName);

                        int i;
                        for (i = 5000; i > 0 && propInput.initialized == 0; i -= 200)
                        {
                            Thread.Sleep(200);
                        }
                        if (propInput.initialized == 0)
                        {
                            return 0;
                        }

                        Thread th = new Thread(GetPropertyProc);
                        th.Start(callBack);
                        return 0;
                    }
                }

                InputDataStruct structInput = GetStartInputStruct(CallType.GetCurrentPropertiesCallType);
                // The BSTR carries the caller's name as given, with null turned into an empty
                // string, while routing uses the normalized machineName.
                structInput.input = AllocMemoryForBSTR(guid, computerName);

                AddOperationHandle(structInput.uiOperationHandle, callBack);
                // Records which machine this handle asks about, so the property handlers can store
                // the answer under the right cache key. It is recorded before the request is sent,
                // so even a reply that comes back at once finds it.
                m_computernameHandleTable[structInput.uiOperationHandle] = machineName;

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, machineName);

            
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }


        /// <summary>
        /// Routing uses the ComputerName inside inputParam. Replies reach the callback through
        /// HandleGetVersionHostoryCallType.
        /// </summary>
        public static uint StartGetVersionHistoryCallType(GetFileVersionsInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.GetFileVersionsCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(GetFileVersionsInputData)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }


        /// <summary>
        /// Takes a caller-supplied Guid, so any unmanaged data the caller placed inside inputParam
        /// under that Guid is freed when this returns.
        /// </summary>
        public static uint StartAddApplicationExtensions(Guid guid, ApplicationExtensionInputData inputParam, HandleCallBackData callBack)
        {
            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.AddApplicationExtensions);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(typeof(ApplicationExtensionInputData)));
                Marshal.StructureToPtr(inputParam, structInput.input, false);

                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, inputParam.ComputerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// inputParam is used directly as the input pointer, and count as uiCntStruct; this method
        /// neither copies nor sizes that memory. If the caller allocated it with AllocMemory under
        /// the same guid, it is freed when this method returns. Otherwise the caller still owns it.
        /// </summary>
        public static uint StartSetApplicationFilters(Guid guid, IntPtr inputParam, uint count, HandleCallBackData callBack)
        {
            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.AddApplicationExtensions);
                structInput.input = inputParam;
                structInput.uiCntStruct = count;
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }

        }



        /// <summary>
        /// Sent as SetApplicationExtensionListCallType with a count of 1 and a null machine name.
        /// HandlingIncomingData routes its replies to HandleAddApplicationExtensions.
        /// </summary>
        public static uint StartSetApplicationFiltersList(ApplicationExtensionInputData inputParam, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();
            try
            {
                InputDataStruct structInput = GetStartInputStruct(CallType.SetApplicationExtensionListCallType);
                structInput.input = AllocMemory(guid, Marshal.SizeOf(inputParam));
                Marshal.StructureToPtr(inputParam, structInput.input, false);
                structInput.uiCntStruct = 1;
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, null);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        /// <summary>
        /// Null is sent as an empty string, both in the BSTR and as the routing name.
        /// </summary>
        public static uint StartGetApplicationExtensionList(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();
            try
            {
                if (computerName == null)
                    computerName = "";
                InputDataStruct structInput = GetStartInputStruct(CallType.GetApplicationExtensionList);
                structInput.input = AllocMemoryForBSTR(guid, computerName);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, computerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }


        /// <summary>
        /// The parameter itself is replaced by the normalized key, so a null or local name is sent
        /// and routed as LOCALHOST.
        /// </summary>
        public static uint StartGetVolumeInfoListCallType(string computerName, HandleCallBackData callBack)
        {
            Guid guid = Guid.NewGuid();

            try
            {
                computerName = GetComputerNameForProperty(computerName);

                InputDataStruct structInput = GetStartInputStruct(CallType.GetVolumeInfoListCallType);
                structInput.input = AllocMemoryForBSTR(guid, computerName);
                AddOperationHandle(structInput.uiOperationHandle, callBack);

                IntPtr ptr = AllocMemory(guid, Marshal.SizeOf(structInput));
                Marshal.StructureToPtr(structInput, ptr, false);
                Proxy.StartOperation(ptr, computerName);
                return structInput.uiOperationHandle;
            }
            finally
            {
                FreeMemory(guid);
            }
        }

        private static void HandleRefreshCallType(OutDataStruct data)
        {
            double count = GetDoubleFromIntPtr(data.output);
        }
        /// <summary>
        /// Looks up the callback for the reply's handle under g_handleSyncObj and calls it after
        /// releasing the lock. Other threads can therefore register or remove handles while the
        /// callback runs. A reply for an unknown or cancelled handle is dropped.
        /// </summary>
        private static void HandleMostCallType(OutDataStruct data)
        {
            uint handle = data.uiOperationHandle;
            HandleCallBackData handleCallBackData = null;
            lock (g_handleSyncObj)
            {
                if (m_htCallback[handle] != null)
                {
                    handleCallBackData = m_htCallback[handle] as HandleCallBackData;
                }
            }
            if (handleCallBackData != null)
                handleCallBackData(data);
        }
        /// <summary>
        /// Performs the same lookup and call as HandleMostCallType. DispatchResponse uses this one
        /// for queued replies.
        /// </summary>
        private static void HandleAllCallTypeWithData(OutDataStruct data)
        {
            uint handle = data.uiOperationHandle;
            HandleCallBackData handleCallBackData = null;
            lock (g_handleSyncObj)
            {
                if (m_htCallback[handle] != null)
                {
                    handleCallBackData = m_htCallback[handle] as HandleCallBackData;
                }
            }
            if (handleCallBackData != null)
                handleCallBackData(data);
        }

        /// <summary>
        /// Each per-call-type handler from here on forwards to HandleMostCallType unchanged. The
        /// exception is HandleGetPropertyCallType, which caches the reply first.
        /// </summary>
        private static void HandleRescueFileCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleDeleteFileCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleDeleteAllFileCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleSetNewPropertiesCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetCurrentExclusionListCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleSetNewExclusionListCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetDirectoryListCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleDeleteDirectoryCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleRecoverDirectoryCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetVolumeListCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleSearchBinCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleSearchDeletedFileCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleSearchRecoverFileCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetLBDirectoryListCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleGetLBFileListCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleVerifyPathCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetFileExtensionCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleSetFileExtensionCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUEGetDeletedFilesCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUEUndeleteFilesCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUEEngineShutdownCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUEUndeletedCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUEPartUndeletedCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUERecordUnavailableCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleUEInsufficientPrivCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUEUndeletedAttribFailCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUEPartUndeleteAttribFailCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUENoFreeSpaceCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleUEDialogBoxUpCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleUEGetFileSystemCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleCtlGetWipeProgCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleCtlGetWipeStatusCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleCtlStartManualWipeCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleCtlCancelManualWipeCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetCommonBinCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetLicensingInfoCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetRecoveryBinListCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetConnectedRemoteSharesCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleReconnectRemoteShareCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleCreateNewRemoteShareCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleDisconnectRemoteShareCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }//Not used
        private static void HandleEmptyRecycleBinCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetDriveSettingsCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleSetDriveSettingsCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleGetFileCountsByApplicationCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleGetGlobalSettingsCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleSetGlobalSettingsCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleInstallUndeleteCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleWipeFreeSpaceCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        /// <summary>
        /// Caches the reply before the callback runs, so a callback that reads GetCurrentProperty
        /// or GetProperties sees the new values. When the callback is HandlePropertyCallBack, as on
        /// the InitProperty path, the reply is stored a second time there and the handle is
        /// removed.
        /// </summary>
        private static void HandleGetPropertyCallType(OutDataStruct data)
        {
            HandlePropertyCallBackNoRemoveHandle(data);
            HandleMostCallType(data);
        }
        private static void HandleSetPropertyCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetVersionHostoryCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleAddApplicationExtensions(OutDataStruct data)
        {
            HandleMostCallType(data);
        }
        private static void HandleGetApplicationExtensionList(OutDataStruct data)
        {
            HandleMostCallType(data);
        }


        private static void HandleGetVolumeInfoListCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }

        private static void HandleConnectRemoteMachineCallType(OutDataStruct data)
        {
            HandleMostCallType(data);
        }


        /// <summary>
        /// Asks the proxy to cancel with an empty machine name, then drops the callback at once.
        /// Any reply that still comes back for the handle is ignored.
        /// </summary>
        public static void CancelOperation(uint handle)
        {
            Proxy.CancelOperation("", handle);
            RemoveOperationHandle(handle);
        }

        public static void Log(string msg)
        {
        }

        /// <summary>
        /// Builds a native array of BSTR pointers: one pointer-sized slot per string, each holding
        /// a BSTR made from that string. The array and all its strings are tracked under guid, so
        /// one FreeMemory call releases them. Null or empty input gives IntPtr.Zero rather than an
        /// empty array.
        /// </summary>
        static IntPtr GetStringList(Guid guid, string[] strs)
        {
            if (strs == null || strs.Length == 0)
                return IntPtr.Zero;

            int iCount = strs.Length;
            IntPtr[] ptrElement = new IntPtr[iCount];

            // For example, 3 strings need 3 × 8 = 24 bytes in a 64-bit process and 12 bytes in a
            // 32-bit one.
            int size = Marshal.SizeOf( typeof( IntPtr ) ) * iCount;
            IntPtr ptrArray = AllocMemory(guid, size);

            for (int i = 0; i < iCount; ++i )
            {
                ptrElement[i] = AllocMemoryForBSTR(guid, strs[i]);
            }
            // Marshal.Copy writes the whole managed pointer array into the native block in one
            // step.
            Marshal.Copy( ptrElement, 0, ptrArray, iCount );

            return ptrArray;
        }

        /// <summary>
        /// List form of the array overload above, with identical layout, empty handling and
        /// ownership.
        /// </summary>
        public static IntPtr GetStringList(Guid guid, List<string> strs)
        {
            if (strs == null || strs.Count == 0)
                return IntPtr.Zero;

            int iCount = strs.Count;
            IntPtr[] ptrElement = new IntPtr[iCount];

            int size = Marshal.SizeOf( typeof( IntPtr ) ) * iCount;
            IntPtr ptrArray = AllocMemory(guid, size);

            for ( int i = 0; i < iCount; ++ i )
            {
                ptrElement[i] = AllocMemoryForBSTR(guid, strs[i]);
            }
            Marshal.Copy( ptrElement, 0, ptrArray, iCount );

            return ptrArray;
        }

        /// <summary>
        /// Joins trimmed, non-blank entries with '|'. For [" a ", "", "b"] it builds "a|b|", and
        /// the trailing '|' is trimmed to give "a|b". It reverses
        /// GetStringListFromDeliminatedString for entries that contain no '|'.
        /// </summary>
        public static string GetDelimitedStringFromStringList(List<string> strs)
        {
            if (strs == null || strs.Count == 0)
                return "";

            StringBuilder sb = new StringBuilder();
            foreach (string str in strs)
            {
                string trimmed = str.Trim();
                if (trimmed.Length > 0)
                {
                    sb.Append(trimmed + "|");
                }
            }
            return sb.ToString().TrimEnd("|".ToCharArray());
        }

        /// <summary>
        /// Reads the pointer's own value as the number; no memory is read. ToInt32 throws
        /// OverflowException in a 64-bit process when the value does not fit in 32 bits.
        /// </summary>
        static int GetIntFromIntPtr(IntPtr ptr)
        {
            return ptr.ToInt32();
        }
        static long GetInt64FromIntPtr(IntPtr ptr)
        {
            return ptr.ToInt64();
        }
        /// <summary>
        /// Unlike the integer helpers, this reads a double from the memory ptr points to, so ptr
        /// must address at least 8 readable bytes.
        /// </summary>
        static double GetDoubleFromIntPtr(IntPtr ptr)
        {
            double[] value = new double[1];
            Marshal.Copy( ptr, value, 0, 1 );
            return value[0];
        }
        /// <summary>
        /// Any non-zero pointer value counts as true.
        /// </summary>
        static bool GetBooleanFromIntPtr(IntPtr ptr)
        {
            return (ptr.ToInt32() == 0 ? false : true);
        }

        /// <summary>
        /// PtrToStringAuto reads a null-terminated string in the platform's default character set,
        /// which is UTF-16 on Windows.
        /// </summary>
        static string GetStringFromIntPtr(IntPtr ptr)
        {
            return Marshal.PtrToStringAuto( ptr );
        }

        /// <summary>
        /// Makes a BSTR copy of str and pushes it on the guid's stack, so FreeMemory can release it
        /// with FreeBSTR. The first allocation for a guid creates the stack.
        /// </summary>
        static IntPtr AllocMemoryForBSTR(Guid guid, string str)
        {
            IntPtr ptr = Marshal.StringToBSTR(str);
            if (m_htStringAllocations[guid] == null)
            {
                Stack<IntPtr> stack = new Stack<IntPtr>();
                stack.Push(ptr);
                m_htStringAllocations[guid] = stack;
            }
            else
            {
                ((Stack<IntPtr>)m_htStringAllocations[guid]).Push(ptr);
            }
            return ptr;
        }

        /// <summary>
        /// Allocates size bytes of unmanaged memory with AllocHGlobal and records the block under
        /// guid. The memory is not zeroed and stays allocated until FreeMemory is called with the
        /// same guid.
        /// </summary>
        public static IntPtr AllocMemory(Guid guid, int size)
        {
            IntPtr ptr = Marshal.AllocHGlobal(size);
            if (m_htMemAllocations[guid] == null)
            {
                Stack<IntPtr> stack = new Stack<IntPtr>();
                stack.Push(ptr);
                m_htMemAllocations[guid] = stack;
            }
            else
            {
                ((Stack<IntPtr>)m_htMemAllocations[guid]).Push(ptr);
            }
            return ptr;
        }

        // Free memory that is used to convert .net to cpp structure
        public static void FreeMemory(Guid guid)
        {
            // Blocks are freed before strings, and each stack is freed in reverse order of
            // allocation. A guid with nothing recorded is a no-op, so a second call for the same
            // guid does nothing.
            if (m_htMemAllocations[guid] != null)
            {
                Stack<IntPtr> stack = m_htMemAllocations[guid] as Stack<IntPtr>;
                while (stack.Count > 0)
                {
                    Marshal.FreeHGlobal(stack.Pop());
                }
                m_htMemAllocations.Remove(guid);
            }

            if (m_htStringAllocations[guid] != null)
            {
                Stack<IntPtr> stack = m_htStringAllocations[guid] as Stack<IntPtr>;
                while (stack.Count > 0)
                {
                    Marshal.FreeBSTR(stack.Pop());
                }
                m_htStringAllocations.Remove(guid);
            }
        }

        /// <summary>
        /// Next handle to hand out. The first request gets 1 and each later request the next
        /// number. StartSetPropertyCallType and StartGetPropertyCallType return 0 when they send no
        /// request.
        /// </summary>
        static uint g_currentHandleValue = 1;
        /// <summary>
        /// Guards both the handle counter and m_htCallback.
        /// </summary>
        static object g_handleSyncObj = new object();
        private static uint GetOperationHandle()
        {
            uint handle;
            lock (g_handleSyncObj)
            {
                handle = g_currentHandleValue++;
            }
            return handle;
        }

        /// <summary>
        /// Forgets the callback for a handle and ignores unknown handles. HandlePropertyCallBack
        /// and HandlingIncomingData can therefore both remove the same handle.
        /// </summary>
        public static void RemoveOperationHandle(uint handle)
        {
            lock (g_handleSyncObj)
            {
                if (m_htCallback[handle] != null)
                {
                    m_htCallback.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Registers or replaces the callback for a handle. A null callback is stored too and is
        /// never invoked.
        /// </summary>
        private static void AddOperationHandle(uint handle, HandleCallBackData callBack)
        {
            lock (g_handleSyncObj)
            {
                m_htCallback[handle] = callBack;
            }
        }

        /// <summary>
        /// Reads cnt BSTR pointers from the native array at input and converts each one to a
        /// string. A count of zero or less, a null pointer, or a count above 100000 returns an
        /// empty list without reading any memory.
        /// </summary>
        static public List<string> GetStringListFromPtr(IntPtr input, int cnt)
        {
            if (cnt <= 0 || input == IntPtr.Zero || cnt > 1e5)
            {
                return new List<string>();
            }

            List<string> result = new List<string>();
            IntPtr ptr = input;
            int i = 0;
            IntPtr[] ptrElement = new IntPtr[cnt];

            Marshal.Copy( input, ptrElement, 0, cnt );

            for (; i < cnt; ++ i )
            {
                string str = Marshal.PtrToStringBSTR(ptrElement[i]);
                result.Add(str);
            }
            return result;
        }

        /// <summary>
        /// Splits on '|' and keeps the trimmed, non-blank parts, so " a| |b " gives ["a", "b"].
        /// Null or whitespace-only input gives an empty list.
        /// </summary>
        static public List<string> GetStringListFromDeliminatedString(string input)
        {
            if (input == null)
                return new List<string>();
            input = input.Trim();
            if (input.Length == 0)
                return new List<string>();

            List<string> result = new List<string>();
            string[] list = input.Split(new char[] { '|' });
            foreach (string line in list)
            {
                string trimmed = line.Trim();
                if (trimmed.Length > 0)
                {
                    result.Add(trimmed);
                }
            }
            return result;
        }

        /// <summary>
        /// Callback used by InitProperty. It stores a property reply in the cache and then removes
        /// the handle. A good reply is saved under the machine recorded for the handle, defaulting
        /// to LOCALHOST. A reply with an error or no output marks the entry initialized with an
        /// error code, so threads waiting in GetProperties stop waiting.
        /// </summary>
        private static void HandlePropertyCallBack(OutDataStruct data)
        {
            if (data.output != IntPtr.Zero && data.errorCode == 0)
            {
                PropertyInputData propData = (PropertyInputData)Marshal.PtrToStructure(data.output, typeof(PropertyInputData));

                string machineName = GetComputerNameForProperty("");
                if (m_computernameHandleTable[data.uiOperationHandle] != null)
                {
                    machineName = m_computernameHandleTable[data.uiOperationHandle] as string;
                }

                // The name in the reply is replaced by the recorded key, so the entry stays under
                // the key it was requested by.
                propData.computerName = machineName;

                SaveProperties(propData, false, data.errorCode);
            }
            else
            {
                string str = string.Empty;
                if (m_computernameHandleTable[data.uiOperationHandle] != null)
                {
                    str = (string)m_computernameHandleTable[data.uiOperationHandle];
                }

                if (data.output == IntPtr.Zero)
                {
                    PropertyInputData emptyData = new PropertyInputData();
                    emptyData.computerName = str;
                    if (data.errorCode != 0)
                    {
                        SaveProperties(emptyData, false, data.errorCode);
                    }
                    else
                    {
                        // No output and no error code still count as failure. The fixed code 5 is
                        // stored so that SaveProperties takes its error path.
                        SaveProperties(emptyData, false, 5);
                    }
                }
                else
                {
                    // Output is present but an error was reported. SaveProperties receives the
                    // error code and records only that code, so these fields are not stored.
                    PropertyInputData propData = (PropertyInputData)Marshal.PtrToStructure(data.output, typeof(PropertyInputData));

                    propData.computerName = str;
                    SaveProperties(propData, false, data.errorCode);
                }
            }
            RemoveOperationHandle(data.uiOperationHandle);
        }

        /// <summary>
        /// Callback for ApplySettings requests. On error it records the code on the machine's cache
        /// entry, creating the entry if needed, and ApplySettings then skips that machine. The only
        /// assignments to errorCode in this class store non-zero codes, so the mark stays.
        /// </summary>
        private static void HandleSetPropertyCallBack(OutDataStruct data)
        {
            if (data.errorCode != 0)
            {
                string machineName = GetComputerNameForProperty("");
                if (m_computernameHandleTable[data.uiOperationHandle] != null)
                {
                    machineName = m_computernameHandleTable[data.uiOperationHandle] as string;
                }
                // The recorded name is already normalized, so passing it through again leaves it
                // unchanged; SRV2 stays SRV2.
                string name = GetComputerNameForProperty(machineName);
                _PropertyInputData propInputData = null;
                if (m_propertyTable[name] != null)
                {
                    propInputData = (_PropertyInputData)m_propertyTable[name];
                }
                else
                {
                    propInputData = new _PropertyInputData();
                    m_propertyTable[name] = propInputData;
                    propInputData.initialized = 0;
                }

                propInputData.errorCode = data.errorCode;
            }
            RemoveOperationHandle(data.uiOperationHandle);
        }

        /// <summary>
        /// Cache step of HandleGetPropertyCallType. It leaves the handle registered so
        /// HandleMostCallType can still find the callback. Exceptions while reading a good reply
        /// are logged and swallowed, so the callback still runs.
        /// </summary>
        private static void HandlePropertyCallBackNoRemoveHandle(OutDataStruct data)
        {
            if (data.output != IntPtr.Zero && data.errorCode == 0)
            {
                try
                {
                    PropertyInputData propData = (PropertyInputData)Marshal.PtrToStructure(data.output, typeof(PropertyInputData));
                    string machineName = GetComputerNameForProperty("");
                    if (m_computernameHandleTable[data.uiOperationHandle] != null)
                    {
                        machineName = m_computernameHandleTable[data.uiOperationHandle] as string;
                    }
                    propData.computerName = machineName;

                    SaveProperties(propData, false, 0);
                }
                catch (Exception ex)
                {
                    Log(ex.ToString());
                }
            }
            else
            {
                // For a failed reply with a recorded machine name it returns without touching the
                // cache. Only a handle with no record gets an error entry, stored under the empty
                // name, which SaveProperties maps to LOCALHOST.
                string str = string.Empty;
                if (m_computernameHandleTable[data.uiOperationHandle] != null)
                {
                    str = (string)m_computernameHandleTable[data.uiOperationHandle];
                    return;
                }

                PropertyInputData emptyData = new PropertyInputData();
                emptyData.computerName = str;
                if (data.errorCode != 0)
                {
                    SaveProperties(emptyData, false, data.errorCode);
                    return;
                }

                SaveProperties(emptyData, false, 5);
            }
        }

        /// <summary>
        /// Writes settings into the cache entry for input.computerName. A non-zero errorCode only
        /// records the error and marks the entry initialized, leaving earlier values in place.
        /// Otherwise every field is replaced under m_propertySyncObject, list strings are split on
        /// '|', and drive settings are parsed from their segments. The entry then ends initialized
        /// with the given isDirty. Exceptions are logged and swallowed.
        /// </summary>
        public static void SaveProperties(PropertyInputData input, bool isDirty, int errorCode)
        {
            try
            {
                string name = GetComputerNameForProperty(input.computerName);
                _PropertyInputData propInputData = null;
                if (m_propertyTable[name] != null)
                {
                    propInputData = (_PropertyInputData)m_propertyTable[name];
                }
                else
                {
                    propInputData = new _PropertyInputData();
                    m_propertyTable[name] = propInputData;
                    propInputData.initialized = 0;
                }

                lock (m_propertySyncObject)
                {
                    if (errorCode != 0)
                    {
                        propInputData.errorCode = errorCode;
                        // initialized goes to 1 even on error, so GetProperties stops waiting and
                        // then returns whatever field values the entry held before.
                        propInputData.initialized = 1;
                        return;
                    }

                    // More than 10000 drives is rejected without marking the entry initialized. A
                    // GetProperties call waiting on a new entry then runs into its timeout and
                    // throws.
                    if (input.NumOfDrives > 10000)
                    {
                        Log("SaveProperties - Invalide number of drives: " + input.NumOfDrives);
                        return;
                    }

                    propInputData.computerName = input.computerName;
                    if (propInputData.computerName == null)
                    {
                        propInputData.computerName = "";
                    }

                    propInputData.EnableAllDrives = input.EnableAllDrives;
                    propInputData.AutoCommonBinRatio = input.AutoCommonBinRatio;
                    propInputData.AutoCommonBinVolumeSize = input.AutoCommonBinVolumeSize;
                    propInputData.AutoPurge = input.AutoPurge;
                    propInputData.AutoSizeRecoveryBin = input.AutoSizeRecoveryBin;
                    propInputData.NumOfAvailableVersions = input.NumOfAvailableVersions;
                    propInputData.AvailableFileVersionList = GetStringListFromDeliminatedString(input.AvailableFileVersionList);
                    propInputData.BinFullWarning = input.BinFullWarning;
                    propInputData.CommonBinPath = input.CommonBinPath;
                    propInputData.CommonBinPurgeTimePeriod = input.CommonBinPurgeTimePeriod;
                    propInputData.CommonBinTimedPurge = input.CommonBinTimedPurge;
                    propInputData.CommonRecoverBin = input.CommonRecoverBin;
                    propInputData.ConfirmDeletetion = input.ConfirmDeletetion;
                    propInputData.DisableWhenFull = input.DisableWhenFull;
                    propInputData.DoNotSaveZeroLengthFiles = input.DoNotSaveZeroLengthFiles;
                    propInputData.EnableBinVirusProtection = input.EnableBinVirusProtection;
                    propInputData.EnableFileVersionLimit = input.EnableFileVersionLimit;
                    propInputData.FixedSizeCommonBinRatio = input.FixedSizeCommonBinRatio;
                    propInputData.FixedSizeCommonBinVolumeSize = input.FixedSizeCommonBinVolumeSize;
                    propInputData.NumOfDrives = input.NumOfDrives;
                    propInputData.IndividualDriveSettings = new List<_DriveSettingsInputData>();

                    // Each drive is one "<...>" segment. Group 1 includes the angle brackets, so
                    // FromString receives, for example, "<x>" for the input "<x><y>", and the
                    // input produces two entries. The number of entries comes from the string, not
                    // from NumOfDrives. A null string gives no entries.
                    string str = input.IndividualDriveSettings ?? "";
                    MatchCollection matches = _regDrives.Matches(str);
                    foreach (Match match in matches)
                    {
                        _DriveSettingsInputData driveSetting = new _DriveSettingsInputData();
                        driveSetting.FromString(match.Groups[1].Value.Trim());
                        propInputData.IndividualDriveSettings.Add(driveSetting);
                    }

                    propInputData.NumOfFileVersion = input.NumOfFileVersion;
                    propInputData.NumOfSavedVersions = input.NumOfSavedVersions;
                    propInputData.SavedFileVersionsList = GetStringListFromDeliminatedString(input.SavedFileVersionsList);
                    propInputData.SaveFileVersions = input.SaveFileVersions;
                    propInputData.SecureDeleteBin = input.SecureDeleteBin;
                    propInputData.SecureDeleteMachine = input.SecureDeleteMachine;
                    // initialized and isDirty are set last, after every field. Because readers
                    // copy under the same lock, none of them sees initialized 1 with half-written
                    // fields.
                    propInputData.initialized = 1;
                    propInputData.isDirty = isDirty;
                }
            }
            catch (Exception ex)
            {
                Service.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the cached settings for a machine in the flat PropertyInputData form, waiting
        /// for them if needed. It holds g_propMutex throughout and waits up to about two seconds
        /// for the entry to fill. If the cached name does not match the one asked for, it
        /// re-requests and waits again, and it throws if the entry is still empty.
        /// </summary>
        public static PropertyInputData GetProperties(Guid guid, string computerName)
        {
            // g_propMutex works as a spin flag: CompareExchange sets it from 0 to 1, and a thread
            // that loses sleeps 200 ms and retries. It is not reentrant, so a thread that already
            // holds it and calls GetProperties or _GetProperties again waits forever.
            while (Interlocked.CompareExchange(ref g_propMutex, 1, 0) != 0)
            {
                Thread.Sleep(200);
            }

            try
            {
                string machineName = GetComputerNameForProperty(computerName);

                _PropertyInputData propInputData = null;
                if (m_propertyTable[machineName] != null)
                {
                    propInputData = (_PropertyInputData)m_propertyTable[machineName];
                }
                else
                {
                    propInputData = new _PropertyInputData();
                    m_propertyTable[machineName] = propInputData;
                    propInputData.initialized = 0;
                }


                // The wait has a 2000 ms budget in 200 ms steps, so there are at most 10 sleeps
                // before it gives up.
                int i = 2000;
                while (propInputData.initialized == 0 && i > 0)
                {
                    Thread.Sleep(200);
                    i -= 200;
                }

                // The timeout is reported with a plain Exception rather than a more specific type.
                if (propInputData.initialized == 0)
                {
                    throw new Exception("m_properties.initialized == 0");
                }

                lock (m_propertySyncObject)
                {
                    bool bReInit = true;
                    // The cached entry matches when the names agree ignoring case, or when both
                    // name this machine as empty, LOCALHOST or the COMPUTERNAME value. For
                    // example, a stored LOCALHOST matches a request for "" and needs no reload.
                    if (propInputData.computerName.ToUpper() == computerName.ToUpper())
                    {
                        bReInit = false;
                    }
                    else if (propInputData.computerName.ToUpper() == "" ||
                        propInputData.computerName.ToUpper() == "LOCALHOST" ||
                        propInputData.computerName.ToUpper() == Environment.GetEnvironmentVariable("COMPUTERNAME").ToUpper())
                    {
                        if (computerName.ToUpper() == "" ||
                            computerName.ToUpper() == "LOCALHOST" ||
                            computerName.ToUpper() == Environment.GetEnvironmentVariable("COMPUTERNAME").ToUpper())
                        {
                            bReInit = false;
                        }
                    }

                    // On a mismatch the entry is reset and a fresh request is sent. That request
                    // is keyed by the same normalized name, so its reply refills this same entry.
                    if (bReInit == true)
                    {
                        propInputData.initialized = 0;
                        InitProperty(computerName);
                    }
                }

                // A second wait with the same 2 second budget, for the request just sent.
                i = 2000;
                while (propInputData.initialized == 0 && i > 0)
                {
                    Thread.Sleep(200);
                    i -= 200;
                }

                if (propInputData.initialized == 0)
                {
                    throw new Exception("m_properties.initialized == 0");
                }

                lock (m_propertySyncObject)
                {

                    PropertyInputData result = new PropertyInputData();
                    result.computerName = propInputData.computerName;
                    result.AutoCommonBinRatio = propInputData.AutoCommonBinRatio;
                    result.EnableAllDrives = propInputData.EnableAllDrives;
                    result.AutoCommonBinVolumeSize = propInputData.AutoCommonBinVolumeSize;
                    result.AutoPurge = propInputData.AutoPurge;
                    result.AutoSizeRecoveryBin = propInputData.AutoSizeRecoveryBin;
                    result.NumOfAvailableVersions = propInputData.NumOfAvailableVersions;
                    result.AvailableFileVersionList = GetDelimitedStringFromStringList(propInputData.AvailableFileVersionList);
                    result.BinFullWarning = propInputData.BinFullWarning;
                    result.CommonBinPath = propInputData.CommonBinPath;
                    result.CommonBinPurgeTimePeriod = propInputData.CommonBinPurgeTimePeriod;
                    result.CommonBinTimedPurge = propInputData.CommonBinTimedPurge;
                    result.CommonRecoverBin = propInputData.CommonRecoverBin;
                    result.ConfirmDeletetion = propInputData.ConfirmDeletetion;
                    result.DisableWhenFull = propInputData.DisableWhenFull;
                    result.DoNotSaveZeroLengthFiles = propInputData.DoNotSaveZeroLengthFiles;
                    result.EnableBinVirusProtection = propInputData.EnableBinVirusProtection;
                    result.EnableFileVersionLimit = propInputData.EnableFileVersionLimit;
                    result.FixedSizeCommonBinRatio = propInputData.FixedSizeCommonBinRatio;
                    result.FixedSizeCommonBinVolumeSize = propInputData.FixedSizeCommonBinVolumeSize;
                    result.NumOfDrives = propInputData.NumOfDrives;
                    // Drive settings are joined by concatenating each entry's ToString with no
                    // separator. Zero drives give an empty string.
                    if (result.NumOfDrives > 0)
                    {
                        StringBuilder drivesStr = new StringBuilder();
                        foreach (_DriveSettingsInputData drive in propInputData.IndividualDriveSettings)
                        {
                            drivesStr.Append(drive.ToString());
                        }
                        result.IndividualDriveSettings = drivesStr.ToString();
                    }
                    else
                    {
                        result.IndividualDriveSettings = "";
                    }

                    result.NumOfFileVersion = propInputData.NumOfFileVersion;
                    result.NumOfSavedVersions = propInputData.NumOfSavedVersions;
                    result.SavedFileVersionsList = GetDelimitedStringFromStringList(propInputData.SavedFileVersionsList);
                    result.SaveFileVersions = propInputData.SaveFileVersions;
                    result.SecureDeleteBin = propInputData.SecureDeleteBin;
                    result.SecureDeleteMachine = propInputData.SecureDeleteMachine;
                    return result;
                }
            }
            finally
            {
                Interlocked.Exchange(ref g_propMutex, 0);
            }
        }


        /// <summary>
        /// Performs the same conversion as GetProperties without waiting or reloading. It takes
        /// g_propMutex and copies whatever the entry holds, even an uninitialized entry.
        /// ApplySettings uses it to build the request it sends.
        /// </summary>
        static private PropertyInputData _GetProperties(Guid guid, string computerName)
        {
            while (Interlocked.CompareExchange(ref g_propMutex, 1, 0) != 0)
            {
                Thread.Sleep(200);
            }

            try
            {
                string machineName = GetComputerNameForProperty(computerName);

                _PropertyInputData propInputData = null;
                if (m_propertyTable[machineName] != null)
                {
                    propInputData = (_PropertyInputData)m_propertyTable[machineName];
                }
                else
                {
                    propInputData = new _PropertyInputData();
                    m_propertyTable[machineName] = propInputData;
                    propInputData.initialized = 0;
                }

                lock (m_propertySyncObject)
                {
                    PropertyInputData result = new PropertyInputData();
                    result.computerName = propInputData.computerName;
                    result.AutoCommonBinRatio = propInputData.AutoCommonBinRatio;
                    result.EnableAllDrives = propInputData.EnableAllDrives;
                    result.AutoCommonBinVolumeSize = propInputData.AutoCommonBinVolumeSize;
                    result.AutoPurge = propInputData.AutoPurge;
                    result.AutoSizeRecoveryBin = propInputData.AutoSizeRecoveryBin;
                    result.NumOfAvailableVersions = propInputData.NumOfAvailableVersions;
                    result.AvailableFileVersionList = GetDelimitedStringFromStringList(propInputData.AvailableFileVersionList);
                    result.BinFullWarning = propInputData.BinFullWarning;
                    result.CommonBinPath = propInputData.CommonBinPath;
                    result.CommonBinPurgeTimePeriod = propInputData.CommonBinPurgeTimePeriod;
                    result.CommonBinTimedPurge = propInputData.CommonBinTimedPurge;
                    result.CommonRecoverBin = propInputData.CommonRecoverBin;
                    result.ConfirmDeletetion = propInputData.ConfirmDeletetion;
                    result.DisableWhenFull = propInputData.DisableWhenFull;
                    result.DoNotSaveZeroLengthFiles = propInputData.DoNotSaveZeroLengthFiles;
                    result.EnableBinVirusProtection = propInputData.EnableBinVirusProtection;
                    result.EnableFileVersionLimit = propInputData.EnableFileVersionLimit;
                    result.FixedSizeCommonBinRatio = propInputData.FixedSizeCommonBinRatio;
                    result.FixedSizeCommonBinVolumeSize = propInputData.FixedSizeCommonBinVolumeSize;
                    result.NumOfDrives = propInputData.NumOfDrives;
                    if (result.NumOfDrives > 0)
                    {
                        StringBuilder drivesStr = new StringBuilder();
                        foreach (_DriveSettingsInputData drive in propInputData.IndividualDriveSettings)
                        {
                            drivesStr.Append(drive.ToString());
                        }
                        result.IndividualDriveSettings = drivesStr.ToString();
                    }
                    else
                    {
                        result.IndividualDriveSettings = "";
                    }

                    result.NumOfFileVersion = propInputData.NumOfFileVersion;
                    result.NumOfSavedVersions = propInputData.NumOfSavedVersions;
                    result.SavedFileVersionsList = GetDelimitedStringFromStringList(propInputData.SavedFileVersionsList);
                    result.SaveFileVersions = propInputData.SaveFileVersions;
                    result.SecureDeleteBin = propInputData.SecureDeleteBin;
                    result.SecureDeleteMachine = propInputData.SecureDeleteMachine;
                    return result;
                }
            }
            finally
            {
                Interlocked.Exchange(ref g_propMutex, 0);
            }
        }

        /// <summary>
        /// Copies the file at dir over setup.exe in the edition's install folder (ClientInstallDir
        /// for Client, ServerInstallDir otherwise), or its X64 subfolder for x64. It does nothing
        /// when the two paths match, compared without case. The key must exist and be writable, or
        /// the registry calls throw.
        /// </summary>
        public static void SetInstallDir(UndeleteEdition edition, Platform platform, string dir)
        {
            using var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ProductDefines.PDT_REG_PATH, true);
            string name = "ServerInstallDir";
            if (edition == UndeleteEdition.Client)
            {
                name = "ClientInstallDir";
            }
            // A value of D:\App on x64 gives D:\App\X64\setup.exe. A value that already ends in a
            // backslash gets no second one.
            string path = registryKey.GetValue(name).ToString();
            if (!path.EndsWith("\\"))
            {
                path = path + "\\";
            }
            if (platform == Platform.x64)
            {
                path = path + "X64\\";
            }
            path = path + "setup.exe";

            if (path.ToUpper() == dir.ToUpper())
                return;

            // File.Copy without the overwrite flag throws when the target exists, so any old
            // setup.exe is deleted first.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.Copy(dir, path);
        }

        /// <summary>
        /// Returns the setup.exe path for the edition and platform. A missing key, a missing value
        /// or an empty value gives an empty string, because lookup failures are swallowed rather
        /// than thrown.
        /// </summary>
        public static string GetInstallDir(UndeleteEdition edition, Platform platform)
        {
            using var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ProductDefines.PDT_REG_PATH);
            string name = "ServerInstallDir";
            string result = "";
            if (edition == UndeleteEdition.Client)
            {
                name = "ClientInstallDir";
            }
            try
            {
                result = registryKey.GetValue(name).ToString();
            }
            catch
            { }

            if (string.IsNullOrEmpty(result))
                return "";

            if (!result.EndsWith("\\"))
            {
                result = result + "\\";
            }
            // For example, a stored value of D:\App on x64 returns D:\App\X64\setup.exe, and on
            // other platforms D:\App\setup.exe.
            if (platform == Platform.x64)
            {
                return result + @"X64\setup.exe";
            }
            return result + "setup.exe";
        }

        /// <summary>
        /// Returns the install folder with a trailing backslash. Editions other than Client and
        /// Server read ProInstallDir. Unlike GetInstallDir nothing is caught here, so a missing key
        /// or value throws.
        /// </summary>
        public static string GetCommonInstallDir(UndeleteEdition edition, Platform platform)
        {
            using var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ProductDefines.PDT_REG_PATH);
            string name = "ProInstallDir";
            if (edition == UndeleteEdition.Client)
            {
                name = "ClientInstallDir";
            }
            else if (edition == UndeleteEdition.Server)
            {
                name = "ServerInstallDir";
            }

            string result = registryKey.GetValue(name).ToString();
            if (!result.EndsWith("\\"))
            {
                result = result + "\\";
            }
            return result;
        }

        /// <summary>
        /// Returns the PathName value as stored, without adding a trailing backslash. A missing key
        /// or value throws.
        /// </summary>
        public static string GetUndeleteDir()
        {
            using var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ProductDefines.PDT_REG_PATH);
            string pathKey = "PathName";
            string path = registryKey.GetValue(pathKey).ToString();
            return path;
        }

        /// <summary>
        /// 0 when free and 1 while GetProperties or _GetProperties holds it. It is changed only
        /// through Interlocked.
        /// </summary>
        static long g_propMutex = 0;
        /// <summary>
        /// Matches one '&lt;...&gt;' segment that has no angle brackets inside. SaveProperties uses
        /// it to split the drive settings string.
        /// </summary>
        public static System.Text.RegularExpressions.Regex _regDrives = 
            new System.Text.RegularExpressions.Regex(
            "(<[^<>]+>)", 
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);

        /// <summary>
        /// Every member is static, so an instance carries no state. Creating one still runs the
        /// static constructor if it has not yet run.
        /// </summary>
        public Service()
        {
        }

        private static System.Text.RegularExpressions.Regex _regNonNumberic = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
        /// <summary>
        /// Returns true when the text holds only digits, '.' and '-'. "12.5" and "-3" pass, while
        /// "1e3" and "12 5" fail. It checks characters only, so "1.2.3" and "--" also pass.
        /// </summary>
        public static bool IsTextNumeric(string text)
        {
            return !_regNonNumberic.IsMatch(text);
        }

    }
}
