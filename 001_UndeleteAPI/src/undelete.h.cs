using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Collections.Generic;

namespace Undelete.API
{
    /// <summary>
    /// This struct wraps the IN and OUT params of the search command
    /// </summary>
    public class OutDataStructWarrper
  {
    /// <summary>
    /// This is the particular GUID used to cookie the search
    /// </summary>
    public Guid guid;

    /// <summary>
    /// This is the OUT param fo the search, where the data about the result is returned
    /// </summary>
    public OutDataStruct data;
  }




  #region Recycle Bin Properties
  /// <summary>
  /// Holds the recovery-bin settings for one machine, including the per-drive list. The uint fields
  /// act as flags or counts; the two lists are not created here and stay null until assigned.
  /// </summary>
  public class _PropertyInputData
  {
    bool _isDirty;
    public int errorCode;
    public string computerName;

    #region General Settings
    /// <summary>
    /// enable or disable recovery bin globally
    /// </summary>
    public uint CommonRecoverBin;
    /// <summary>
    /// enable or disable recovery bin on all drives
    /// </summary>
    public uint EnableAllDrives;
    /// <summary>
    /// if auto sizing should be used
    /// </summary>
    public uint AutoSizeRecoveryBin;
    /// <summary>
    /// perform automatic purging (automatic by free space or timed purging)
    /// </summary>
    public uint AutoPurge;
    /// <summary>
    /// disable recovery bin when the medium is full
    /// </summary>
    public uint DisableWhenFull;
    /// <summary>
    /// whether to issue a net warning or not, when the bin is about to be full
    /// </summary>
    public uint BinFullWarning;
    /// <summary>
    /// various general settings
    /// </summary>
    public uint DoNotSaveZeroLengthFiles;
    public uint EnableBinVirusProtection;
    public uint SecureDeleteBin;
    public uint SecureDeleteMachine;
    public uint ConfirmDeletetion;

    #region size and ratios of volumes
    public ulong FixedSizeCommonBinVolumeSize;
    public uint FixedSizeCommonBinRatio;
    public ulong AutoCommonBinVolumeSize;
    public uint AutoCommonBinRatio;
    #endregion
    /// <summary>
    /// Whether the common recovery bin is a timed purge
    /// </summary>
    public uint CommonBinTimedPurge;
    /// <summary>
    /// contains the timed purge peiord in days if the Common Bin is a timed purge type
    /// </summary>
    public uint CommonBinPurgeTimePeriod;
    #endregion
    #region File versions
    /// <summary>
    /// save version of files
    /// </summary>
    public uint SaveFileVersions;
    /// <summary>
    /// enable the feature of savig up to x copyies of each file
    /// </summary>
    public uint EnableFileVersionLimit;
    /// <summary>
    /// contains the max number of file copies in copy to limit sittings
    /// </summary>
    public uint NumOfFileVersion;
    #endregion
    #region General Protected Vars
    /// <summary>
    /// contains the permanent path to the recovery bin on the machine or if using a UNC path (if in server mode)
    /// </summary>
    public string CommonBinPath;
    #endregion
    #region saved file versions
    /// <summary>
    /// Contains the number of saved versions on the machine
    /// </summary>
    public uint NumOfSavedVersions;
    /// <summary>
    /// stores the path to saved file versions. (as it is saved on the machine, not the server)
    /// </summary>
    public List<string> SavedFileVersionsList;
    #endregion
    #region available file versions
    /// <summary>
    /// Contains the number of saved versions on the machine
    /// </summary>
    public uint NumOfAvailableVersions;
    /// <summary>
    /// stores the path to saved file versions. (as it is saved on the machine, not the server)
    /// </summary>
    public List<string> AvailableFileVersionList;
    #endregion

    #region drives Settings
    /// <summary>
    /// contains the number of drives to work with in the next 2 array vars
    /// </summary>
    public uint NumOfDrives;
    /// <summary>
    /// holds the drive settings
    /// </summary>
    public List<_DriveSettingsInputData> IndividualDriveSettings;
    #endregion

    
    /// <summary>
    /// This flag indicate wether the Settings has already been loads at least once. not we dont use this right now. Since we load the settings every time we enter the registratio dialog.
    /// </summary>
    public uint initialized;
    /// <summary>
    /// this flag indicates whether the data in this struct has changed. during the session.
    /// It tells us whether we need to save the data to the server when hitting OK.
    /// 
    /// We must always hit this flag when changing data.
    /// 
    /// Actually not in use at the moment, since we save right when hitting OK from the dialog.
    /// </summary>
    public bool isDirty
    {
      get { return _isDirty; }
      set { _isDirty = value; }    
    }
  }

  /// <summary>
  /// Settings for one drive, with a text form via ToString and FromString.
  /// </summary>
  public class _DriveSettingsInputData
  {
    /// <summary>
    /// enable or disable backup on this dirvie
    /// </summary>
    public uint EnableRecoveryBin;
    public uint PercentOfFreeSpace;
    public ulong VolumeFreeSpaceSize;
    public uint PercentOfTotalDisk;

    public ulong VolumeTotalSize;
    /// <summary>
    /// whether to do timed purging or not
    /// </summary>
    public uint EnableTimedPurge;
    /// <summary>
    /// the number of days to export in the timed purge timedPurgePeiord
    /// </summary>
    public uint TimedPurgePeriod;
    /// <summary>
    /// save deleted files from macs
    /// </summary>
    public uint EnableDeletedFromMac;
    /// <summary>
    /// wipe the free space on the drive on each full backup
    /// </summary>
    public uint AutoWipeFreeSpace;
    /// <summary>
    /// use secure delete on this drive
    /// </summary>
    public uint EnableSecureDelete;
    /// <summary>
    /// the drive letter this infor relate to
    /// </summary>
    public string DriveLabel;

    /// <summary>
    /// Writes the fields between '&lt;' and '&gt;', separated by '|', in the exact order FromString
    /// reads them; changing the order or count here means changing FromString too. Example:
    /// "&lt;1|10|500|20|1000|0|7|0|0|1|C:&gt;".
    /// </summary>
    public override string ToString()
    {
      return "<"
        + EnableRecoveryBin + "|"
        + PercentOfFreeSpace + "|"
        + VolumeFreeSpaceSize + "|"
        + PercentOfTotalDisk + "|"
        + VolumeTotalSize + "|"
        + EnableTimedPurge + "|"
        + TimedPurgePeriod + "|"
        + EnableDeletedFromMac + "|"
        + AutoWipeFreeSpace + "|"
        + EnableSecureDelete + "|"
        + DriveLabel + ">"; 
    }

    /// <summary>
    /// Parses the text written by ToString: outer angle brackets are trimmed and the rest split on
    /// '|' into 11 fields in the same order. A value with fewer fields throws
    /// IndexOutOfRangeException, and a non-numeric field throws FormatException, leaving the fields
    /// already assigned changed.
    /// </summary>
    public void FromString(string input)
    {
      var cleanInput = input.Trim(new char[]{'<','>'});
      var list = cleanInput.Split(new char[] { '|' });

      // Numbers go through a signed Int32 before the cast, so a stored value above Int32.MaxValue
      // fails to parse even though the field is a uint; a negative text such as "-1" wraps to
      // 4294967295.
      EnableRecoveryBin = (uint) Convert.ToInt32(list[0]);
      PercentOfFreeSpace = (uint)Convert.ToInt32(list[1]);
      // Sizes parse as Int64, so byte counts up to Int64.MaxValue round-trip; larger ulong values
      // written by ToString throw OverflowException here.
      VolumeFreeSpaceSize = (ulong) Convert.ToInt64(list[2]);
      PercentOfTotalDisk = (uint) Convert.ToInt32(list[3]);

      VolumeTotalSize = (ulong)Convert.ToInt64(list[4]);
      EnableTimedPurge = (uint)Convert.ToInt32(list[5]);
      TimedPurgePeriod = (uint)Convert.ToInt32(list[6]);
      EnableDeletedFromMac = (uint)Convert.ToInt32(list[7]);

      AutoWipeFreeSpace = (uint)Convert.ToInt32(list[8]);
      EnableSecureDelete = (uint)Convert.ToInt32(list[9]);
      // Only the label is trimmed. It is the last field, so a label containing '|' would be cut at
      // the first bar, and a label ending in '<' or '>' loses it to the outer Trim.
      DriveLabel = list[10].Trim();
    }
  }

  #endregion
  #region Other Input Structs
  /// <summary>
  /// Sequential layout with BSTR strings, so field order and types must match the native structure
  /// this is marshalled into.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct ApplicationExtensionInputData//(. ComputerName / ExtensionList.)
  {
    [MarshalAs(UnmanagedType.BStr)]
    public string ComputerName;
    [MarshalAs(UnmanagedType.BStr)]
    public string ExtensionList;
    public override string ToString()
    {
      return string.Format("Computer Name: {0}; Extension List: {1}", ComputerName, ExtensionList);
    }
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct SearchFreeSpaceInputData //(. ComputerName / DirectoryPath / FileName / bIncludeSubDir . )
  {
    [MarshalAs(UnmanagedType.BStr)]
    public string ComputerName;
    [MarshalAs(UnmanagedType.BStr)]
    public string DirectoryPath;
    [MarshalAs(UnmanagedType.BStr)]
    public string FileName;
    public uint bIncludeSubDir;
    
    public override string ToString()
    {
      return string.Format("Computer Name: {0}; Directory: {1}; FileName: {2}; Include SubDirs: {3}", ComputerName, DirectoryPath, FileName, bIncludeSubDir);
    }
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct RestoreFileFromFreeSpaceInputData//(. ComputerName / FileSystemType / FileName / 
  //                    FilePath / TargetLocation / uFileRecordNumber / 
  //                    uFileEntryNumber. )
  {
    [MarshalAs(UnmanagedType.BStr)]
    public string ComputerName;
    [MarshalAs(UnmanagedType.BStr)]
    public string FileSystemType;
    [MarshalAs(UnmanagedType.BStr)]
    public string FileName;
    [MarshalAs(UnmanagedType.BStr)]
    public string FilePath;
    [MarshalAs(UnmanagedType.BStr)]
    public string TargetLocation;
    public uint uFileRecordNumber;
    public uint uFileEntryNumber;

    /// <summary>
    /// Only the computer name and file path are logged; the other fields are left out of the text.
    /// </summary>
    public override string ToString()
    {
      return string.Format("Computer Name: {0}; File Path: {1}", ComputerName, FilePath);
    }
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct WipeFreeSpaceCancelInput
  {
    [MarshalAs(UnmanagedType.BStr)]
    public string ComputerName;
    /// <summary>
    /// Unsigned 64-bit, so the native side must declare the field with the same 8-byte width for
    /// the layout to match.
    /// </summary>
    public ulong wipeId;

    public override string ToString()
    {
      return string.Format("Computer Name: {0}; Wipe ID: {1}", ComputerName, wipeId);
    }
  }

  [StructLayout(LayoutKind.Sequential)]
  public struct RemoteConnectInput
    {
      [MarshalAs(UnmanagedType.BStr)]
      public string ComputerName;
      [MarshalAs(UnmanagedType.BStr)]
      public string UserName;
      [MarshalAs(UnmanagedType.BStr)]
      public string Password;

      /// <summary>
      /// The password is deliberately left out of this text, since ToString output can end up in
      /// logs.
      /// </summary>
      public override string ToString()
      {
        return string.Format("Computer Name: {0}; User Name: {1}", ComputerName, UserName);
      }
  }
  #endregion

}
