/* Stand-in for the Undelete engine (Undelete.API.Foundation.dll / UDRIDLL.dll), not the engine.
   The records it exchanges with Undelete.API, as .NET marshals them on LP64 Linux (x86-64, arm64);
   copied from shared/undelete_abi.h (engine-protocol.md, appendix A). */
#ifndef UNDELETE_ABI_H
#define UNDELETE_ABI_H
#include <stdint.h>
typedef uint16_t *BSTR;                 /* .NET Unix BSTR: uint32 byte length at p-4, UTF-16LE chars, 0x0000 terminator */
typedef void (*UndeleteCallback)(void *outData);   /* receives OutDataStruct*, platform default (cdecl) */

typedef struct { uint32_t uiCallNumber, uiOperationHandle, uiCntStruct; UndeleteCallback callBack; void *input; } InputDataStruct;
typedef struct { uint32_t uiCallNumber, uiOperationHandle, uiCntStruct, bComplete; int32_t errorCode; BSTR ErrorMessage; void *output; } OutDataStruct;

/* ---- inputs ---- */
typedef struct { BSTR ComputerName; uint32_t IsFromVersionWindow; BSTR FileName; BSTR RecoveryBinDirectory; BSTR TargetLocation; uint32_t FileState; uint64_t FileDeletedTime; } RestoreFileInputData;
typedef struct { BSTR ComputerName; uint32_t IsFromVersionWindow; BSTR FileName; BSTR RecoveryBinDirectory; uint32_t FileState; int64_t FileDeletedTime; } DeleteRecoveryBinFileInputData;
typedef struct { BSTR ComputerName; BSTR ParentDirectory; } DeleteRecoveryBinDirectoryInputData;
typedef struct { BSTR ComputerName; BSTR ParentDirectory; BSTR TargetLocation; uint32_t IncludeSubDir; } RestoreDirectoryInputData;
typedef struct { BSTR ComputerName; BSTR ParentDirectory; } GetDirectoryListInputData;
typedef struct { BSTR ComputerName; BSTR ParentDirectory; uint32_t IncludeSubfolder; uint64_t TimeFilter; BSTR ApplicationNameFilter; BSTR FileNameFilter; BSTR DeletedBy; BSTR OwnedBy; uint32_t SearchEntireComputer; } GetDeletedFileListInputData;
typedef struct { BSTR ComputerName; BSTR DirectoryPath; BSTR FileName; uint32_t bIncludeSubDir; } SearchFreeSpaceInputData;
typedef struct { BSTR ComputerName; BSTR FileSystemType; BSTR FileName; BSTR FilePath; BSTR TargetLocation; uint32_t uFileRecordNumber; uint32_t uFileEntryNumber; } RestoreFileFromFreeSpaceInputData;
typedef struct { BSTR ComputerName; BSTR FileName; uint32_t FileState; } GetFileVersionsInputData;
typedef struct { BSTR ComputerName; uint32_t NumOfExclusions; BSTR pExclusionList; } ExclusionListInputData;
typedef struct { BSTR ComputerName; uint32_t NumOfFileExtensions; BSTR pFileExtensionList; } SetFileExtensionInputData;
typedef struct { BSTR ComputerName; BSTR ExtensionList; } ApplicationExtensionInputData;
typedef struct { BSTR ComputerName; BSTR VolumeName; } WipeFreeSpaceInputData;
typedef struct { BSTR ComputerName; uint64_t wipeId; } WipeFreeSpaceCancelInput;
typedef struct { BSTR ComputerName; BSTR UserName; BSTR Password; } RemoteConnectInput;
typedef struct { BSTR DisplayAs; BSTR Path; BSTR UseName; BSTR Password; } CreateNewRemoteShareInputData;
typedef struct { BSTR ComputerName; BSTR ShareName; BSTR UseName; BSTR Password; } ReconnectRemoteShareInputData;
typedef struct { BSTR ComputerName; BSTR ShareName; } DisconnectRemoteShareInputData;
typedef struct {                          /* in (call 5) and out (call 6) */
  BSTR computerName;
  uint32_t CommonRecoverBin, EnableAllDrives, AutoSizeRecoveryBin, AutoPurge, DisableWhenFull, BinFullWarning,
           DoNotSaveZeroLengthFiles, EnableBinVirusProtection, SecureDeleteBin, SecureDeleteMachine, ConfirmDeletetion;
  uint64_t FixedSizeCommonBinVolumeSize; uint32_t FixedSizeCommonBinRatio;
  uint64_t AutoCommonBinVolumeSize; uint32_t AutoCommonBinRatio, CommonBinTimedPurge, CommonBinPurgeTimePeriod,
           SaveFileVersions, EnableFileVersionLimit, NumOfFileVersion;
  BSTR CommonBinPath; uint32_t NumOfSavedVersions; BSTR SavedFileVersionsList;
  uint32_t NumOfAvailableVersions; BSTR AvailableFileVersionList; uint32_t NumOfDrives; BSTR IndividualDriveSettings;
} PropertyInputData;

/* ---- outputs ---- */
typedef struct { BSTR FileName, DateModified, Type, Size, NumVersion, OriginalLocation, DateDeleted, DeletedBy, OwnedBy, RecoveryBinDirectory; uint64_t uDeletedDate; uint32_t FileState; } GetDeletedFileListOutputData;
typedef struct { BSTR FileName, FilePath, DateModified, DateDeleted; uint64_t FileSize; uint32_t lFileRecordNumber, lFileEntryNumber; BSTR FileSystemType; } SearchFreeSpaceOutputData;
typedef struct { BSTR FileName, DateModified, Size, DateDeleted, DeletedBy, OwnedBy, RecoveryBinPath; uint64_t uDeletedDate; uint32_t FileState; } GetFileVersionsOutputData;
typedef struct { BSTR FileName, RecoveryBinPath; uint32_t FileState; int64_t FileDeletedTime; } RestoreFileOutputData;
typedef struct { BSTR FileName, RecoveryBinPath; uint32_t FileState, IsFromVersionWindow; int64_t FileDeletedTime; } DeleteRecoveryBinFileOutputData;
typedef struct { BSTR VolumeLabel; uint32_t uPercentDone; } EmptyRecycleBinOutputData;
typedef struct { BSTR wcGUID, cDriveLetter, sDirLabel, sGuiLabel; int64_t i64SpaceFreed; uint32_t bRemovable, bValid; } VolumesOutput;
typedef struct { BSTR FileExtension, Description; uint32_t uExcludeState; } SetFileExtensionOutputData;
typedef struct { BSTR AppName; uint32_t NumOfFiles; } ApplicationStatisticsOutputData;
typedef struct { BSTR ComputerName, ShareName; uint32_t IsConnected, uStatus; } RemoteShareOutputData;
typedef struct { uint32_t isTrial, isExpired, UDEdition, TrialDaysRemaining; BSTR VersionString; } UndeleteLicenseData;
typedef struct { BSTR wcVolSpec; uint32_t isAutomatic, ulPercentDone; uint64_t ullStartTime; uint32_t ulJobError; uint64_t wipeJobId; } GetWipeProgOutputData;
#endif
