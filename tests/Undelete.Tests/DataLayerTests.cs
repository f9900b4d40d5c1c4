using Priritix.Undelete.UI.DataInterface;
using Undelete.API;
using Xunit;
using static Undelete.Tests.Engine;

namespace Undelete.Tests;

/// <summary>The program's data layer: UndeleteManager's requests, as the program calls them, against the stand-in.</summary>
public class DataLayerTests
{
    static readonly UndeleteManager M = UndeleteManager.GetInstance();
    static readonly string Local = Environment.GetEnvironmentVariable("COMPUTERNAME");
    static readonly DateTime HourAgo = Root.Now.AddHours(-1);
    const string Docs = @"Local Disk (C:)\docs";

    /// <summary>Performs a request and copies its events (and what copy takes) until the last call, or until count events.</summary>
    static List<UndeleteRequestResponseArgs> Perform(object request, Action perform, int count = 0, Action copy = null)
    {
        var events = new List<UndeleteRequestResponseArgs>();
        var done = new ManualResetEventSlim();
        var ev = request.GetType().GetEvent("OnUpdatedData");
        UpdateEventHandler h = (s, e) => { lock (events) { events.Add(e); copy?.Invoke(); if (e.LastCall || events.Count == count) done.Set(); } };
        ev.AddEventHandler(request, h);
        try { perform(); Assert.True(done.Wait(10000), "no last call"); }
        finally { ev.RemoveEventHandler(request, h); }
        return events;
    }

    static int Error(object request, Action perform) => Perform(request, perform).Single().ErrorCode;

    static List<DeletedFileInfo> Search(string key, FilterInfo filter, out List<UndeleteRequestResponseArgs> events)
    {
        var req = M.RequestDeletedFilesConcurrentlyManager;
        events = Perform(req, () => req.PerformRequest(key, filter));
        return events.SelectMany(e => (List<DeletedFileInfo>)e.Data).ToList();
    }

    static List<DeletedFileInfo> InFolder(string folder) =>
        Search(folder, new FilterInfo("", "", "", 0, false, "", false) { ParentDirectory = folder }, out _);

    [Fact]
    public void ProductDataMapsTheExpiredTrial()
    {
        using var r = new Root("C");
        var req = M.RequestGetProductDataManager;
        Assert.Equal(0, Error(req, () => req.PerformRequest()));
        var p = req.Output;
        Assert.Equal((UndeleteEdition.Professional, "10", "10.0.0", true, true, 0),
            (p.UndeleteEdition, p.Version, p.FullVersion, p.IsTrial, p.IsExpired, p.TrialDaysRemaining));
    }

    [Fact]
    public void BinVolumesAndFolders()
    {
        using var r = new Root("C", "D", "E");
        r.Deleted("C/docs/sub", "a.txt", HourAgo);
        r.Deleted("C/docs/sub2", "a.txt", HourAgo);
        r.Deleted("D", "b.txt", HourAgo);
        var vols = M.RequestRecoveryBinVolumesManager;
        Perform(vols, () => vols.PerformRequest(""));
        Assert.Equal([("Local Disk (C:)", FileSystemObjectType.Drive), ("Local Disk (D:)", FileSystemObjectType.Drive)], vols.Output.Select(v => (v.Name, v.Type)));

        var dirs = M.RequestRecoveryBinDirConcurrentlyManager;
        Perform(dirs, () => dirs.PerformRequest(Docs, Docs, ""));
        Assert.Equal(["sub", "sub2"], dirs.Output(Docs).Select(d => d.Name));
        Assert.False(dirs.IsRequestInProgress(Docs));
    }

    [Fact]
    public void DeletedFilesByFolderInPieces_AndByFilter()
    {
        using var r = new Root("C", "D");
        for (int i = 0; i < 150; i++) r.Deleted("C/many", $"f{i:000}.txt", HourAgo);
        var newest = r.Deleted("C/docs/sub", "report.doc", HourAgo, "12345");
        r.Deleted("C/docs/sub", "report.doc", Root.Now.AddDays(-3));
        r.Deleted("D", "old.doc", Root.Now.AddDays(-3));

        var many = Search("many", new FilterInfo("", "", "", 0, false, "", false) { ParentDirectory = @"Local Disk (C:)\many" }, out var events);
        Assert.Equal([(100, true, false), (50, false, true)], events.Select(e => (((List<DeletedFileInfo>)e.Data).Count, e.HasNewContent, e.LastCall)));
        Assert.Equal(150, many.Select(f => f.Name).Distinct().Count());
        Assert.False(M.RequestDeletedFilesConcurrentlyManager.IsRequestInProgress("many"));

        // The filter dialog's "All local drives": name pattern, last 24 hours, subfolders.
        var f = Search("filter", new FilterInfo("", "*.DOC", "", 86400, false, "", true), out _).Single();
        Assert.Equal(("report.doc", "DOC", 5ul, 2, @"C:\docs\sub", @"Local Disk (C:)\docs\sub", newest, Local),
            (f.Name, f.FileType, f.FileSize, f.NumVersions, f.OriginalLocation, f.RecoveryBinDirectory, f.uDeleteDate, f.ComputerName));
        Assert.Equal(HourAgo.ToString("yyyy-MM-dd HH:mm:ss"), f.DateDeleted.ToString("yyyy-MM-dd HH:mm:ss"));
        Assert.Equal("5 bytes", Priritix.Undelete.UI.Utils.FileSizeExtensions.ToFileSize(f.FileSize)); // the list's Size column
    }

    [Fact]
    public void RestoreFilesToTheirPlaceAndToAFolder_RestoreAFolder()
    {
        using var r = new Root("C");
        r.Deleted("C/docs", "a.txt", HourAgo, "aaa");
        r.Deleted("C/docs", "b.txt", HourAgo, "bee");
        r.Deleted("C/p1/sub", "c.txt", HourAgo, "sea");
        r.Deleted("C/p2", "d.txt", HourAgo, "dee");
        var files = InFolder(Docs).OrderBy(f => f.Name).ToList();

        // As RestoreFilesQueue does: the original location, or the chosen folder; one reply per file.
        var req = M.RequestRestoreFilesManager;
        var events = Perform(req, () => req.PerformRequestList(
            [new RestoreFileParameters(files[0].OriginalLocation, files[0]), new RestoreFileParameters(r.At("out"), files[1])], files[0].ComputerName), 2);
        Assert.Equal([("a.txt", 0), ("b.txt", 0)], events.Select(e => (((RestoreFileOutput)e.Data).FileName, e.ErrorCode)).Order());
        Assert.Equal([(true, false, HourAgo), (false, true, HourAgo)], events.Select(e => (e.HasNewContent, e.LastCall, ((RestoreFileOutput)e.Data).FileDeletedTime)));
        Assert.Equal("aaa", File.ReadAllText(r.At("volumes/C/docs/a.txt")));
        Assert.Equal("bee", File.ReadAllText(r.At("out/b.txt")));
        Assert.Empty(r.Files("bin/C/docs"));

        // RecoverFilesViewModel.RestoreFolder: a child folder goes to its parent's path, a root folder (no parent) to its place.
        var dir = M.RequestRestoreDirectoryManager;
        Assert.Equal(0, Error(dir, () => dir.PerformRequest(new RestoreDirectoryParam(@"Local Disk (C:)\p1\sub", true, @"Local Disk (C:)\p1"), "")));
        Assert.Equal("sea", File.ReadAllText(r.At("volumes/C/p1/sub/c.txt")));
        Assert.Equal(0, Error(dir, () => dir.PerformRequest(new RestoreDirectoryParam(@"Local Disk (C:)\p2", true, null), "")));
        Assert.Equal("dee", File.ReadAllText(r.At("volumes/C/p2/d.txt")));
    }

    [Fact]
    public void DeleteFilesAndAFolderFromTheBin_EmptyAllBinsWithProgress()
    {
        using var r = new Root("C", "D");
        r.Deleted("C/docs", "a.txt", HourAgo);
        r.Deleted("C/docs", "b.txt", HourAgo);
        r.Deleted("C/docs", "keep.txt", HourAgo);
        r.Deleted("C/other/sub", "c.txt", HourAgo);
        r.Deleted("D", "d.txt", HourAgo);
        var files = InFolder(Docs).Where(f => f.Name != "keep.txt").ToList();

        var del = M.RequestDeleteFileFromRecoveryBinManager;
        var events = Perform(del, () => del.PerformRequestList(files, files[0].ComputerName), 2);
        Assert.Equal([("a.txt", 0), ("b.txt", 0)], events.Select(e => (((DeleteFromRecoveryBinOutput)e.Data).FileName, e.ErrorCode)).Order());
        Assert.Equal([(true, false, HourAgo), (false, true, HourAgo)], events.Select(e => (e.HasNewContent, e.LastCall, ((DeleteFromRecoveryBinOutput)e.Data).FileDeletedTime)));
        Assert.Equal(["keep.txt"], InFolder(Docs).Select(f => f.Name));

        // A folder deleted from the bin is gone when its parent is listed again.
        var dirs = M.RequestRecoveryBinDirConcurrentlyManager;
        const string other = @"Local Disk (C:)\other";
        Perform(dirs, () => dirs.PerformRequest(other, other, ""));
        Assert.Equal(["sub"], dirs.Output(other).Select(d => d.Name));
        var dir = M.RequestDeleteDirectoryFromRecoveryBinManager;
        Assert.Equal(0, Error(dir, () => dir.PerformRequest(other + @"\sub", "")));
        Perform(dirs, () => dirs.PerformRequest(other, other, ""));
        Assert.Empty(dirs.Output(other));

        var empty = M.RequestEmptyAllRecoveryBinsManager;
        var progress = new List<(string, int)>();
        events = Perform(empty, () => empty.PerformRequest(""), copy: () => progress.Add((empty.Output.Volume, empty.Output.PercentComplete)));
        Assert.Equal([("Local Disk (C:)", 50), ("Local Disk (D:)", 100), ("Local Disk (D:)", 100)], progress);
        Assert.True(events.Last().LastCall);
        Assert.Empty(Directory.GetFiles(r.At("bin"), "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void SettingsReadSavedAndReadBack()
    {
        using var r = new Root("C", "D");
        var get = M.RequestGetSettingsManager;
        var save = M.RequestSaveSettingsManager;
        UndeleteSettings Read() { Assert.Equal(0, Error(get, () => get.PerformRequest(""))); return get.Output; }
        var original = Read();
        try
        {
            var s = Read();
            s.NumOfFileVersion = 7;
            s.CommonBinPath = @"\\server\bin";
            s.SavedFileVersionsList = ["doc", "xls"];
            s.NumOfSavedVersions = 2;
            s.DriveSettings = [new DriveSettings("<1|20|100|10|200|1|7|0|1|0|Local Disk (C:)>"), new DriveSettings("<0|5|300|6|400|0|0|1|0|1|Local Disk (D:)>")];
            s.NumOfDrives = 2;
            Assert.Equal(0, Error(save, () => save.PerformRequest(s, "")));
            Assert.False(save.IsRequestInProgress);

            var back = Read();
            Assert.Equal(s.SerializeGlobalSettings(), back.SerializeGlobalSettings());
            Assert.Equal([(true, 20u, 100ul, 200ul, true, 7u, true, "Local Disk (C:)"), (false, 5u, 300ul, 400ul, false, 0u, false, "Local Disk (D:)")],
                back.DriveSettings.Select(d => (d.EnableRecoveryBin, d.PercentOfFreeSpace, d.VolumeFreeSpaceSize, d.VolumeTotalSize, d.EnableTimedPurge, d.TimedPurgePeriod, d.AutoWipeFreeSpace, d.DriveLabel)));
        }
        finally { Error(save, () => save.PerformRequest(original, "")); }   // the stand-in keeps settings for the process
    }

    [Fact]
    public void ExclusionsExtensionsAndAppFiltersSavedAndReadBack_TopDocumentTypes()
    {
        using var r = new Root("C");
        r.Deleted("C/docs", "a.doc", HourAgo);
        r.Deleted("C/docs", "b.TXT", HourAgo);
        r.Deleted("C", "c.jpg", HourAgo);

        var getExt = M.RequestGetFileExtensionsManager;
        Perform(getExt, () => getExt.PerformRequest(""));   // SettingsManager's load, before the user's changes
        var saveExt = M.RequestSaveFileExtensionsManager;
        Assert.Equal(0, Error(saveExt, () => saveExt.PerformRequest([new(".tmp", "Temporary files", false), new(".log", "Log files", true), new(".TMP", "dup", true)], "")));
        var saveEx = M.RequestSaveExclusionListManager;
        Assert.Equal(0, Error(saveEx, () => saveEx.PerformRequest([@"\*\*.tmp", @"\cache\*\", @"\*\*.TMP"], "")));

        var getEx = M.RequestGetExclusionListManager;
        Perform(getEx, () => getEx.PerformRequest(""));
        Assert.Equal([@"\*\*.tmp", @"\cache\*\"], getEx.Output, StringComparer.OrdinalIgnoreCase);
        Perform(getExt, () => getExt.PerformRequest(""));
        Assert.Equal([(".log", "Log files", false), (".tmp", "Temporary files", true)], getExt.Output.Select(e => (e.Extension, e.Description, e.IsExcluded)));

        var saveApps = M.RequestSaveAppFilterInfoManager;
        Assert.Equal(0, Error(saveApps, () => saveApps.PerformRequest([new("Docs", ["doc", "txt"]), new("Pictures", ["jpg"]), new("Music", ["mp3"])], "")));
        Assert.False(saveApps.IsRequestInProgress);
        var getApps = M.RequestGetAppFilterInfoManager;
        Perform(getApps, () => getApps.PerformRequest(""));
        Assert.Equal(["<Docs|doc|txt>", "<Pictures|jpg>", "<Music|mp3>"], getApps.Output.Select(a => a.ToString()));

        var top = M.RequestTopDocumentTypesManager;
        Perform(top, () => top.PerformRequest(""));
        Assert.Equal([("Docs", 2), ("Pictures", 1)], top.Output.Select(t => (t.ApplicationName, t.NumFiles)));
    }

    [Fact]
    public void LiveVolumesFoldersAndFiles()
    {
        using var r = new Root("C", "D");
        r.Put("volumes/C/Users/bob/notes.txt");
        r.Put("volumes/C/boot.ini");
        var vols = M.RequestFileSystemVolumesManager;
        Perform(vols, () => vols.PerformRequest(""));
        Assert.Equal([("Local Disk (C:)", Local), ("Local Disk (D:)", Local)], vols.Output.Select(v => (v.Name, v.ComputerName)));
        var dirs = M.RequestFileSystemDirectoriesManager;
        Perform(dirs, () => dirs.PerformRequest(@"Local Disk (C:)\Users", ""));
        Assert.Equal([("bob", FileSystemObjectType.Folder)], dirs.Output.Select(d => (d.Name, d.Type)));
        var files = M.RequestFileSystemFilesManager;
        Perform(files, () => files.PerformRequest("Local Disk (C:)", ""));
        Assert.Equal([("boot.ini", FileSystemObjectType.File)], files.Output.Select(d => (d.Name, d.Type)));
        Perform(files, () => files.PerformRequest(@"Local Disk (C:)\Users", ""));
        Assert.Empty(files.Output);
    }

    [Fact]
    public void FileVersionHistoryNewestFirst()
    {
        using var r = new Root("C");
        var times = new[] { 3, 1, 2 }.Select(h => r.Deleted("C/docs", "a.txt", Root.Now.AddHours(-h))).OrderDescending().ToList();
        var file = InFolder(Docs).Single();
        var req = M.RequestFileVersionHistoryManager;
        // FileVersionsViewModel: the file's original folder, its name and state.
        Perform(req, () => req.PerformRequest(new FileVersionHistoryParam(file.OriginalLocation, file.Name, file.FileState), file.ComputerName));
        Assert.Equal(times, req.Output.Select(v => v.uDeleteDate));
        Assert.Equal([1, 2, 3], req.Output.Select(v => v.VersionNumber));
        Assert.All(req.Output, v => Assert.Equal((true, Docs, @"C:\docs"), (v.IsFromVersionWindow, v.RecoveryBinDirectory, v.OriginalLocation)));
    }

    [Fact]
    public void DigDeeperSearchThenRestoreFromFreeSpace()
    {
        using var r = new Root("C");
        r.Put("freespace/C/old/report.doc", "remnant");
        r.Put("freespace/C/old/sub/plan.doc");
        r.Put("freespace/C/old/notes.txt");
        var search = M.RequestDeletedFilesFromFreeSpaceConcurrentlyManager;
        Perform(search, () => search.PerformRequest("dig", new FreeSpaceFilter(@"C:\old", "*.doc", true)));
        var found = search.Output("dig").OrderBy(f => f.Name).ToList();
        Assert.Equal([("plan.doc", @"C:\old\sub", true), ("report.doc", @"C:\old", true)], found.Select(f => (f.Name, f.OriginalLocation, f.IsFromFreeSpace)));

        var restore = M.RequestRestoreFromFreeSpaceManager;
        Assert.Equal(0, Error(restore, () => restore.PerformRequest(new RestoreFileParameters(r.At("out"), found[1]), found[1].ComputerName)));
        Assert.Equal("remnant", File.ReadAllText(r.At("out/report.doc")));
    }

    [Fact]
    public void WipeFreeSpaceStartProgressCancel()
    {
        using var r = new Root("C");
        SetEnv("UNDELETE_STANDIN_WIPE_MS", "10000");
        try
        {
            var start = M.RequestWipeFreeSpaceManager;
            var progress = M.RequestWipeFreeSpaceProgressManager;
            Assert.Equal(0, Error(start, () => start.PerformRequest("Local Disk (C:)", "")));
            Perform(progress, () => progress.PerformRequest(""));
            var job = progress.Output.Single();
            Assert.Equal(("Local Disk (C:)", false, 0u), (job.Volume, job.IsAutomatic, job.JobError));
            Assert.InRange(job.StartTime, Root.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.InRange(job.PercentComplete, 0, 99);

            var cancel = M.RequestCancelWipeFreeSpaceManager;
            Assert.Equal(0, Error(cancel, () => cancel.PerformRequest(job.WipeJobId, "")));
            Perform(progress, () => progress.PerformRequest(""));
            Assert.Empty(progress.Output);
        }
        finally { SetEnv("UNDELETE_STANDIN_WIPE_MS", "3000"); }
    }

    [Fact]
    public void NetworkShareCreatedListedReconnectedDisconnected()
    {
        using var r = new Root("C");
        var name = "Share " + Guid.NewGuid().ToString("N")[..6];
        var create = M.RequestCreateNewNetworkShareManager;
        Assert.Equal(0, Error(create, () => create.PerformRequest(new CreateNewRemoteShareParam(name, "pw", @"\\fileserver\docs", "u"), "")));
        Assert.Equal((name, "fileserver", true, FileSystemObjectType.NetworkShare), (create.Output.Name, create.Output.ComputerName, create.Output.IsConnected, create.Output.Type));

        var list = M.RequestRecoveryBinNetworkSharesManager;
        Perform(list, () => list.PerformRequest(""));
        Assert.Contains((name, "fileserver", true), list.Output.Select(s => (s.Name, s.ComputerName, s.IsConnected)));

        // RecoverFilesViewModel: reconnect and disconnect go to the share's computer.
        var reconnect = M.RequestReconnectToNetworkShareManager;
        Assert.Equal(0, Error(reconnect, () => reconnect.PerformRequest(new CreateNewRemoteShareParam(name, "u", "pw"), "fileserver")));
        Assert.Equal((name, true), (reconnect.Output.Name, reconnect.Output.IsConnected));
        var disconnect = M.RequestDisconnectNetworkShareManager;
        Assert.Equal(0, Error(disconnect, () => disconnect.PerformRequest(name, "fileserver")));
        Perform(list, () => list.PerformRequest(""));
        Assert.DoesNotContain(name, list.Output.Select(s => s.Name));
    }

    [Fact]
    public void RemoteConnectionRefusedForTheExpiredTrial_TheLocalComputerStays()
    {
        using var r = new Root("C");
        var pc = "farpc-" + Guid.NewGuid().ToString("N")[..8];
        var logon = new RequestConnectToRemoteMachine(M);
        Assert.Equal(0, Error(logon, () => logon.PerformRequest(new UserCredentials("corp", "admin", "secret"), pc)));

        var rc = M.RemoteControlManager;
        RemoteConnectArgs result = null;
        var done = new ManualResetEventSlim();
        InitialConnectionHandler h = (s, e) => { result = e; done.Set(); };
        rc.OnInitialConnection += h;
        try { rc.ConnectToComputer("corp", pc); Assert.True(done.Wait(10000)); }
        finally { rc.OnInitialConnection -= h; }
        Assert.Equal((pc, Local, ConnectionResult.TrialExpired), (result.NewComputer, result.OldComputer, result.Result));
        Assert.True(rc.IsCurrentComputerLocal());
        Assert.Equal(Local, M.CurrentComputerName);
        Assert.False(rc.IsConnecting);
    }

    [Fact]
    public void AnErrorReplyClearsTheOutput()
    {
        using var r = new Root("C");
        r.Deleted("C/docs/sub", "a.txt", HourAgo);
        var dirs = M.RequestRecoveryBinDirConcurrentlyManager;
        Perform(dirs, () => dirs.PerformRequest(Docs, Docs, ""));
        Assert.Single(dirs.Output(Docs));
        Directory.Delete(r.At("bin/C/docs"), true);
        var e = Perform(dirs, () => dirs.PerformRequest(Docs, Docs, "")).Single();
        Assert.Equal((3, true, true), (e.ErrorCode, e.LastCall, e.HasNewContent));
        Assert.Equal(Docs, e.Key);
        Assert.Empty(dirs.Output(Docs));
    }

    [Fact]
    public void ACancelledRequestDropsItsLateReplies()
    {
        using var r = new Root("C");
        r.Deleted("C/docs", "a.txt", HourAgo);
        var req = M.RequestDeletedFilesConcurrentlyManager;
        var events = new List<UndeleteRequestResponseArgs>();
        UpdateEventHandler h = (s, e) => { lock (events) events.Add(e); };
        SetEnv("UNDELETE_STANDIN_DELAY_MS", "200");
        req.OnUpdatedData += h;
        try
        {
            req.PerformRequest("cancelled", new FilterInfo("", "*", "", 0, true, "", true));
            Assert.True(req.IsRequestInProgress("cancelled"));
            req.CancelRequest("cancelled");
            Assert.False(req.IsRequestInProgress("cancelled"));
            Thread.Sleep(600);
        }
        finally { req.OnUpdatedData -= h; SetEnv("UNDELETE_STANDIN_DELAY_MS", "50"); }
        Assert.Empty(events);
        Assert.Empty(req.Output("cancelled"));
    }
}
