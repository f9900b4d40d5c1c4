/*
 * Declares the delegates and sequential-layout structs passed between managed and native code.
 * InputDataStruct carries a call number, an operation handle, a count and raw pointers to a
 * callback and its input. OutDataStruct returns the same number, handle and count, and adds a
 * completion flag, an error code, a BSTR error message and an output pointer.
 * ElementArrayCallbackData describes an element array by pointer and count. CallType numbers the
 * operations and UndeleteEdition the product editions.
 */
using System;
using System.Runtime.InteropServices;

namespace Undelete.API {
    /// <summary>
    /// Receives an untyped pointer and leaves reading it to the handler, whereas HandleCallBackData
    /// gets an OutDataStruct that is already marshalled.
    /// </summary>
    public delegate void CallbackType( System.IntPtr data );
    public delegate void HandleCallBackData( OutDataStruct outData );
    public delegate void PushinstallCallback( PIData data );
    
    /// <summary>
    /// Every member has an explicit value, 0 through 52 with no gaps, so the integers do not depend
    /// on declaration order; a new operation would take 53.
    /// </summary>
    public enum CallType {
        InvalidCallCallType = 0,
        RefreshCallType = 1,
        RescueFileCallType = 2,
        DeleteFileCallType = 3,
        DeleteAllFileCallType = 4,
        SetNewPropertiesCallType = 5,
        GetCurrentPropertiesCallType = 6,
        GetCurrentExclusionListCallType = 7,
        SetNewExclusionListCallType = 8,
        GetDirectoryListCallType = 9,
        DeleteDirectoryCallType = 10,
        RecoverDirectoryCallType = 11,
        GetVolumeListCallType = 12,
        SearchBinCallType = 13,
        SearchDeletedFileCallType = 14,
        SearchRecoverFileCallType = 15,
        GetLBDirectoryListCallType = 16,
        GetLBFileListCallType = 17,
        VerifyPathCallType = 18,
        GetFileExtensionCallType = 19,
        SetFileExtensionCallType = 20,
        UEGetDeletedFilesCallType = 21,
        UEUndeleteFilesCallType = 22,
        UEEngineShutdownCallType = 23,
        UEUndeletedCallType = 24,
        UEPartUndeletedCallType = 25,
        UERecordUnavailableCallType = 26,
        UEInsufficientPrivCallType = 27,
        UEUndeletedAttribFailCallType = 28,
        UEPartUndeleteAttribFailCallType = 29,
        UENoFreeSpaceCallType = 30,
        UEDialogBoxUpCallType = 31,
        UEGetFileSystemCallType = 32,
        CtlGetWipeProgCallType = 33,
        CtlGetWipeStatusCallType = 34,
        CtlStartManualWipeCallType = 35,
        CtlCancelManualWipeCallType = 36,
        GetCommonBinCallType = 37,
        GetRecoveryBinListCallType = 38,
        GetApplicationExtensionList = 39,
        AddApplicationExtensions = 40,
        RemoveApplicationExtensions = 41,
        GetApplicationStatistics = 42,
        GetConnectedRemoteSharesCallType = 43,
        ReconnectRemoteShareCallType = 44,
        CreateNewRemoteShareCallType = 45,
        DisconnectRemoteShareCallType = 46,
        GetFileVersionsCallType = 47,
        GetLicenseDataCallType = 48,
        GetVolumeInfoListCallType = 49,
        SetApplicationExtensionListCallType = 50,
        GetViewVersionComputerNameAndPathCallType = 51,
        ConnectRemoteMachineCallType = 52
    }

    /// <summary>
    /// Home to None match the numbers reported in UndeleteLicenseData.UDEdition; the editions from
    /// Free on are the program's own and are mapped from UDEdition by RequestGetProductData.
    /// </summary>
    public enum UndeleteEdition {
        Home = 1,
        Professional = 2,
        Server = 3,
        Client = 4,
        BadLicense = 5,
        None = 6,
        Free = 7,
        Recover_1 = 8,
        Recover_2 = 9,
        ClientViewer = 10,
        TrialWithMonitoring = 11,
        Enterprise = 12
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ElementArrayCallbackData {
        public uint ElementType;
        /// <summary>
        /// Elements is a raw pointer that the marshaller does not follow, so whatever it points to,
        /// with NumElements beside it, has to be read by hand through Marshal methods.
        /// </summary>
        public System.IntPtr Elements;
        public uint NumElements;
        public uint Complete;
        public uint ErrorCode;
        [MarshalAs(UnmanagedType.BStr)]
        public string ErrorMessage;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct InputDataStruct {
        public uint uiCallNumber;
        public uint uiOperationHandle;
        public uint uiCntStruct;
        /// <summary>
        /// Both pointers are copied as plain addresses. A delegate passed as callBack must be
        /// converted with Marshal.GetFunctionPointerForDelegate and kept referenced while native
        /// code can still call it, or the garbage collector may reclaim it.
        /// </summary>
        public System.IntPtr callBack;
        public System.IntPtr input;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OutDataStruct {
        public uint uiCallNumber;
        public uint uiOperationHandle;
        public uint uiCntStruct;
        public uint bComplete;
        public int errorCode;
        [MarshalAs(UnmanagedType.BStr)]
        public string ErrorMessage;
        public System.IntPtr output;
    }

    /// <summary>
    /// Has no StructLayout attribute, but C# structs default to sequential layout. Its eight ushort
    /// fields in this order match the Win32 SYSTEMTIME structure, 16 bytes.
    /// </summary>
    public struct SystemTime
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }
}
