/*
 * Defines the marshalled layouts of the inputs and outputs for each native operation: recovery bin
 * listing, restoring and deleting files and directories, file versions, properties and per-drive
 * settings, exclusion and extension lists, free-space wiping, volumes, application statistics and
 * remote shares. Strings cross as BSTRs and numbers as fixed-width integers, and several UInt32
 * fields carry BOOL-style flags. Lists travel as a count beside either one BSTR or, in the _old
 * variants, a raw IntPtr whose memory the marshaller does not manage. Field order is the layout,
 * so reordering, adding or removing fields changes what native code reads.
 */
using System;
using System.Runtime.InteropServices;

namespace Undelete.API
{
    /// <summary>
    /// Has no StructLayout attribute, but C# structs default to sequential layout, so the declared
    /// order still sets the marshalled layout, as in the other unattributed structs here.
    /// </summary>
    public struct SearchFreeSpaceOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string FileName;                 //BSTR      wcFileName;
        [MarshalAs(UnmanagedType.BStr)]
        public string FilePath;                 //BSTR      wcFilePath;
        [MarshalAs(UnmanagedType.BStr)]
        public string DateModified;                 //BSTR      wcDateModified;
        [MarshalAs(UnmanagedType.BStr)]
        public string DateDeleted;              //BSTR      wcDateDeleted;
        public UInt64 FileSize;      //Byte64 llFileSize;
        public UInt32 lFileRecordNumber;        //DWORD         lFileRecordNumber;
        public UInt32 lFileEntryNumber;         //DWORD       lFileEntryNumber;
        [MarshalAs(UnmanagedType.BStr)]
        public string FileSystemType;           //BSTR          wcFileSystemType;
    }
    public struct UndeleteLicenseData
    {
        /// <summary>
        /// UDEdition is a raw UInt32 rather than an UndeleteEdition, so a number outside that enum
        /// still marshals; cast it and compare it against Home through None before use.
        /// </summary>
        public UInt32 isTrial;
        public UInt32 isExpired;
        public UInt32 UDEdition;
        public UInt32 TrialDaysRemaining;

        [MarshalAs(UnmanagedType.BStr)]
        public string VersionString;
    };
    public struct PropertyInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string computerName;             // BSTR     wcComputerName;
        public UInt32 CommonRecoverBin;
        public UInt32 EnableAllDrives;

        public UInt32 AutoSizeRecoveryBin;
        public UInt32 AutoPurge;
        public UInt32 DisableWhenFull;
        public UInt32 BinFullWarning;
        public UInt32 DoNotSaveZeroLengthFiles;

        public UInt32 EnableBinVirusProtection;
        public UInt32 SecureDeleteBin;

        public UInt32 SecureDeleteMachine;
        public UInt32 ConfirmDeletetion;

        /// <summary>
        /// Each bin sizing mode pairs a 64-bit volume size with a UInt32 ratio:
        /// FixedSizeCommonBinVolumeSize with FixedSizeCommonBinRatio here, and
        /// AutoCommonBinVolumeSize with AutoCommonBinRatio below.
        /// </summary>
        public UInt64 FixedSizeCommonBinVolumeSize;
        public UInt32 FixedSizeCommonBinRatio;

        public UInt64 AutoCommonBinVolumeSize;
        public UInt32 AutoCommonBinRatio;
        public UInt32 CommonBinTimedPurge;
        public UInt32 CommonBinPurgeTimePeriod;

        public UInt32 SaveFileVersions;
        public UInt32 EnableFileVersionLimit;
        public UInt32 NumOfFileVersion;



        /// <summary>
        /// The lists below each travel as a single BSTR next to a count field, not as arrays, so
        /// whoever writes the string and whoever reads it must agree on how entries are separated
        /// inside it.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string CommonBinPath;
        public UInt32 NumOfSavedVersions;

        [MarshalAs(UnmanagedType.BStr)]
        public string SavedFileVersionsList;
        public UInt32 NumOfAvailableVersions;
        [MarshalAs(UnmanagedType.BStr)]
        public string AvailableFileVersionList;

        public UInt32 NumOfDrives;

        /// <summary>
        /// Per-drive settings arrive as one string with NumOfDrives beside it, not as
        /// DriveSettingsInputData values.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string IndividualDriveSettings;
    }


    // for setting and getting common settings for a single drive
    public struct DriveSettingsInputData
    {
        public UInt32 EnableRecoveryBin;
        /// <summary>
        /// Each limit appears both as a percentage and as an absolute 64-bit size:
        /// PercentOfFreeSpace with VolumeFreeSpaceSize, and PercentOfTotalDisk with
        /// VolumeTotalSize.
        /// </summary>
        public UInt32 PercentOfFreeSpace;
        public UInt64 VolumeFreeSpaceSize;

        public UInt32 PercentOfTotalDisk;
        public UInt64 VolumeTotalSize;
        public UInt32 EnableTimedPurge;
        public UInt32 TimedPurgePeriod;
        public UInt32 EnableDeletedFromMac;
        public UInt32 AutoWipeFreeSpace;
        public UInt32 EnableSecureDelete;

        [MarshalAs(UnmanagedType.BStr)]
        public string DriveLabel; // cannot use this as key because some label could be the same for
                   // multiple drives for removable media
    };



    /// <summary>
    /// Carries the whole exclusion list in one BSTR with NumOfExclusions beside it;
    /// ExclusionListInputData_old below has the same count but a raw pointer in place of the
    /// string.
    /// </summary>
    public struct ExclusionListInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName; // BSTR    wcComputerName;
        public UInt32 NumOfExclusions;

        [MarshalAs(UnmanagedType.BStr)]
        public string pExclusionList;
    };

    public struct ExclusionListInputData_old
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        public UInt32 NumOfExclusions;

        /// <summary>
        /// Only the pointer value is marshalled; the memory it addresses must be allocated, kept
        /// alive for the call and freed by the caller.
        /// </summary>
        public IntPtr pExclusionList;
    };




    [StructLayout(LayoutKind.Sequential)]
    public struct DeleteRecoveryBinDirectoryInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string ParentDirectory;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct DeleteRecoveryBinFileInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName; // should be 32 length
        public UInt32 IsFromVersionWindow; // !=0 for version window
        [MarshalAs(UnmanagedType.BStr)]
        public string FileName; // full file name, including full path, begins with drive
        // letter followed by colon ":"
        [MarshalAs(UnmanagedType.BStr)]
        public string RecoveryBinDirectory; // parent directory of this file
        public UInt32 FileState;
        /// <summary>
        /// Signed 64-bit here and in DeleteRecoveryBinFileOutputData and RestoreFileOutputData, but
        /// unsigned in RestoreFileInputData. The width matches, so the layout is the same, but a
        /// value at or above 2^63 reads as negative in this field.
        /// </summary>
        public Int64 FileDeletedTime; // should be typeof __int64
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct GetDeletedFileListInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string ParentDirectory;
        public UInt32 IncludeSubfolder;
        /// <summary>
        /// TimeFilter needs 8-byte alignment, so the marshaller inserts 4 bytes after
        /// IncludeSubfolder. On 64-bit it moves from offset 20 to 24, and on 32-bit from 12 to 16.
        /// </summary>
        public UInt64 TimeFilter;
        [MarshalAs(UnmanagedType.BStr)]
        public string ApplicationNameFilter;
        [MarshalAs(UnmanagedType.BStr)]
        public string FileNameFilter;
        [MarshalAs(UnmanagedType.BStr)]
        public string DeletedBy;
        [MarshalAs(UnmanagedType.BStr)]
        public string OwnedBy;
        public UInt32 SearchEntireComputer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GetFileVersionsInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string FileName;
        public UInt32 FileState;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GetDirectoryListInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string ParentDirectory;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RestoreFileInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName; // should be 32 length
        public UInt32 IsFromVersionWindow; // !=0 for version window
        [MarshalAs(UnmanagedType.BStr)]
        public string FileName; // full file name, including full path, begins with drive
        // letter followed by colon ":"
        [MarshalAs(UnmanagedType.BStr)]
        public string RecoveryBinDirectory; // parent directory of this file
        [MarshalAs(UnmanagedType.BStr)]
        public string TargetLocation; // path to where you want this file restore
        public UInt32 FileState;

        public UInt64 FileDeletedTime; // should be typeof ULONGLONG in c++
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct RestoreDirectoryInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName; // should be 32 length
        [MarshalAs(UnmanagedType.BStr)]
        public string ParentDirectory; // full path for the directory you want to recover
        // this must include drive letter and colon ":"
        [MarshalAs(UnmanagedType.BStr)]
        public string TargetLocation; // path to where you want this directory to be restore to
        public UInt32 IncludeSubDir;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct WipeFreeSpaceInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string VolumeName;
    }


    /// <summary>
    /// Only 0 to 3 are named; a raw status number outside that range still casts to WipeStatus
    /// without error and matches no member.
    /// </summary>
    public enum WipeStatus
    {
        Unknown = 0,
        InProgress = 1,
        AnotherOneInProgress = 2,
        Stopped = 3
    }

    /// <summary>
    /// CharSet.Unicode only affects strings left to default marshalling. VolumeLabel has an
    /// explicit BStr, so the attribute changes nothing here, as in the other Unicode-attributed
    /// structs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct EmptyRecycleBinOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string VolumeLabel;
        public UInt32 uPercentDone;
    }
    /// <summary>
    /// Size, dates and NumVersion arrive as strings; uDeletedDate and FileState are the only
    /// numeric fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GetDeletedFileListOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string FileName;
        [MarshalAs(UnmanagedType.BStr)]
        public string DateModified;
        [MarshalAs(UnmanagedType.BStr)]
        public string Type;
        [MarshalAs(UnmanagedType.BStr)]
        public string Size;
        [MarshalAs(UnmanagedType.BStr)]
        public string NumVersion;
        [MarshalAs(UnmanagedType.BStr)]
        public string OriginalLocation;
        [MarshalAs(UnmanagedType.BStr)]
        public string DateDeleted;
        [MarshalAs(UnmanagedType.BStr)]
        public string DeletedBy;
        [MarshalAs(UnmanagedType.BStr)]
        public string OwnedBy;
        [MarshalAs(UnmanagedType.BStr)]
        public string RecoveryBinDirectory;
        public UInt64 uDeletedDate;
        public UInt32 FileState;
    }
    /// <summary>
    /// Holds the same fields as DeleteRecoveryBinFileInputData minus ComputerName, with
    /// RecoveryBinPath in place of RecoveryBinDirectory, but in a different order, so the two
    /// structs are not interchangeable in memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DeleteRecoveryBinFileOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string FileName;

        [MarshalAs(UnmanagedType.BStr)]
        public string RecoveryBinPath;

        public UInt32 FileState;

        public UInt32 IsFromVersionWindow; // !=0 for version window

        public Int64 FileDeletedTime;

    }
    [StructLayout(LayoutKind.Sequential)]
    public struct DeleteRecoveryBinFileListOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName; // should be 32 length
        public UInt32 IsFromVersionWindow; // !=0 for version window
        public UInt32 NumFiles;
        /// <summary>
        /// A raw pointer with NumFiles as its count. The marshaller stops at the address, so
        /// entries are read by hand, for example by advancing Marshal.SizeOf of the element struct
        /// per item.
        /// </summary>
        public IntPtr pDeleteRecoveryBinFileData;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct GetFileVersionsOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string FileName;
        [MarshalAs(UnmanagedType.BStr)]
        public string DateModified;
        [MarshalAs(UnmanagedType.BStr)]
        public string Size;
        [MarshalAs(UnmanagedType.BStr)]
        public string DateDeleted;
        [MarshalAs(UnmanagedType.BStr)]
        public string DeletedBy;
        [MarshalAs(UnmanagedType.BStr)]
        public string OwnedBy;
        [MarshalAs(UnmanagedType.BStr)]
        public string RecoveryBinPath;

        public UInt64 uDeletedDate;
        public UInt32 FileState;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct RestoreFileOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string FileName;

        [MarshalAs(UnmanagedType.BStr)]
        public string RecoveryBinPath;

        public UInt32 FileState;

        public Int64 FileDeletedTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GetTopDocumentTypesInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName; // should be 32 length
        [MarshalAs(UnmanagedType.BStr)]
        public string Path; // folder or volume path
        public Int32 NumToGet; // should be int
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct GetWipeStatusOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string wcVolSpec;
        public UInt32 isAutomatic;
        /// <summary>
        /// ulPad is private but still takes 4 bytes. In a 32-bit process it moves ullStartTime from
        /// offset 8 to 16, after the 4-byte BSTR pointer, isAutomatic and ulPad. In a 64-bit
        /// process natural alignment places ullStartTime at 16 either way.
        /// </summary>
        UInt32 ulPad;
        public UInt64 ullStartTime;
        public UInt64 ullEndTime;
        public UInt64 ullClustersWiped;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct GetWipeProgOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string wcVolSpec;
        public UInt32 isAutomatic;
        public UInt32 ulPercentDone;
        public UInt64 ullStartTime;
        /// <summary>
        /// Here ulPercentDone fills the slot that ulPad fills in GetWipeStatusOutputData. So in
        /// both 32- and 64-bit processes ullStartTime sits at 16, ulJobError at 24 and wipeJobId,
        /// aligned to 8, at 32.
        /// </summary>
        public UInt32 ulJobError; // uses VDJob_t enum
        public UInt64 wipeJobId; // uint64_t
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VolumesInput
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string computerName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VolumesOutput
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string wcGUID;           //wchar_t VolGUID;
        [MarshalAs(UnmanagedType.BStr)]
        public string cDriveLetter;     //wcDriveLetter;   // "C:"
        [MarshalAs(UnmanagedType.BStr)]
        public string sDirLabel;        //wcDirLabel;      // "SDIR Label"
        [MarshalAs(UnmanagedType.BStr)]
        public string sGuiLabel;        //wcGuiLabel;      // "Label", in GUI

        public Int64 i64SpaceFreed;        // space freed (bytes), this is gigantic (volume*10)
        public UInt32 bRemovable;
        public UInt32 bValid;
    }

    // set/get application extension list
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ApplicationExtensionInputData_old
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string AppName;  // wchar_t AppName[16];
        public UInt32 NumOfExtensions;
        /// <summary>
        /// ExtensionList is a raw pointer beside NumOfExtensions; unlike the BSTR lists elsewhere,
        /// nothing here marshals its contents.
        /// </summary>
        public IntPtr ExtensionList;  //wchar_t * ExtensionList;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ApplicationExtensionOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string AppName;  // wchar_t AppName[16];
        public UInt32 NumOfExtensions;
        /// <summary>
        /// As in ApplicationExtensionInputData_old, ExtensionList arrives as a bare address that
        /// the reader must walk itself, using NumOfExtensions.
        /// </summary>
        public IntPtr ExtensionList;  // wchar_t * ExtensionList;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ApplicationStatisticsOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string AppName;  // wchar_t AppName[16];
        public UInt32 NumOfFiles;
    }

    public struct Volume_Info_Data
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string wcGUID;// [VOLUME_GUID_LENGTH];
        [MarshalAs(UnmanagedType.BStr)]
        public string cDriveLetter;
        public UInt64 uVolumeTotalSize;
        public UInt64 uVolumeFreespaceSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SetFileExtensionInputData_old
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        public UInt32 NumOfFileExtensions;
        public IntPtr pFileExtensionList;
    }

    /// <summary>
    /// Carries the list as one BSTR. SetFileExtensionInputData_old above has the same ComputerName
    /// and count but a raw pointer, so the two differ only in their last field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SetFileExtensionInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        public UInt32 NumOfFileExtensions;
        [MarshalAs(UnmanagedType.BStr)]
        public string pFileExtensionList;
    }

    /// <summary>
    /// Backed by int with members starting at 1, so default(EnableRecoveryBinTypes), which is 0,
    /// names no member; an unset field of this type reads as 0.
    /// </summary>
    public enum EnableRecoveryBinTypes : int
    {
        EnableDisableIndividual = 1,
        EnableOnAll = 2,
        TurnOffOnAll = 3
    };



    [StructLayout(LayoutKind.Sequential)]
    public struct SetFileExtensionOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string FileExtension;
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;
        public UInt32 uExcludeState;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CreateNewRemoteShareInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string DisplayAs;
        [MarshalAs(UnmanagedType.BStr)]
        public string Path;
        [MarshalAs(UnmanagedType.BStr)]
        public string UseName; //currently not use
        [MarshalAs(UnmanagedType.BStr)]
        public string Password; //currently not use
    }

    public struct ReconnectRemoteShareInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string ShareName;
        [MarshalAs(UnmanagedType.BStr)]
        public string UseName; //currently not use
        [MarshalAs(UnmanagedType.BStr)]
        public string Password; //currently not use
    };

    public struct DisconnectRemoteShareInputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string ShareName;
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct RemoteShareOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string ShareName;
        /// <summary>
        /// IsConnected, like Disconnected below, is a UInt32 BOOL: any non-zero value means true,
        /// so compare it with zero rather than 1.
        /// </summary>
        public UInt32 IsConnected;//BOOL
        public UInt32 uStatus;
    };

    public struct DisconnectRemoteShareOutputData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ComputerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string ShareName;
        public UInt32 Disconnected;//BOOL
    };
}
