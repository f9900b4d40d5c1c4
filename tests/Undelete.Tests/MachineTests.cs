using System.Collections.Concurrent;
using Undelete.API;
using Xunit;
using static Undelete.Tests.Engine;

namespace Undelete.Tests;

/// <summary>Live volumes, Dig Deeper, free-space wipes, network shares and push-install.</summary>
public class MachineTests
{
    [Fact]
    public void LiveVolumesFoldersAndFiles()
    {
        using var r = new Root("C", "D");
        r.Put("volumes/C/Users/bob/notes.txt");
        r.Put("volumes/C/boot.ini");
        Directory.CreateDirectory(r.At("volumes/C/Windows"));
        r.Deleted("C", "old.txt", Root.Now, "12345");

        var vols = Run(cb => Service.StartGetVolumeListCallType("", cb), Recs<VolumesOutput>()).All<VolumesOutput>();
        Assert.Equal([("C:", "Local Disk (C:)", 5L, 1u), ("D:", "Local Disk (D:)", 0L, 1u)],
            vols.Select(v => (v.cDriveLetter, v.sGuiLabel, v.i64SpaceFreed, v.bValid)));

        List<Piece> Browse(bool folders, string parent)
        {
            var input = new GetDirectoryListInputData { ComputerName = "", ParentDirectory = parent };
            return folders ? Run(cb => Service.StartGetLBDirectoryListCallType(input, cb), Strings) : Run(cb => Service.StartGetLBFileListCallType(input, cb), Strings);
        }
        Assert.Equal(["Users", "Windows"], (List<string>)Browse(true, @"Local Disk (C:)\").Single().Data);
        Assert.Equal(["bob"], (List<string>)Browse(true, @"C:\/users").Single().Data);
        Assert.Equal(["boot.ini"], (List<string>)Browse(false, "Local Disk (C:)").Single().Data);
        Assert.Equal(["notes.txt"], (List<string>)Browse(false, @"Local Disk (C:)\Users\bob").Single().Data);
        Assert.Equal(3, Browse(true, @"Local Disk (C:)\nope").Single().Error);
    }

    [Fact]
    public void DigDeeperSearchThenRestore()
    {
        using var r = new Root("C");
        r.Put("freespace/C/old/report.doc", "remnant");
        r.Put("freespace/C/old/sub/plan.doc");
        r.Put("freespace/C/old/notes.txt");
        var search = new SearchFreeSpaceInputData { ComputerName = "", DirectoryPath = @"C:\/old", FileName = "*.doc", bIncludeSubDir = 1 };

        var found = Run(cb => Service.StartUEGetDeletedFilesCallType(Guid.NewGuid(), search, cb), Recs<SearchFreeSpaceOutputData>()).Single();
        var files = ((List<SearchFreeSpaceOutputData>)found.Data).OrderBy(f => f.FileName).ToList();
        Assert.Equal([("plan.doc", @"C:\old\sub"), ("report.doc", @"C:\old")], files.Select(f => (f.FileName, f.FilePath)));
        Assert.All(files, f => Assert.Equal("NTFS", f.FileSystemType));

        RestoreFileFromFreeSpaceInputData Restore(uint record) => new()
        {
            ComputerName = "", FileSystemType = "NTFS", FileName = "report.doc", FilePath = "",
            TargetLocation = r.At("out") + @"\", uFileRecordNumber = record, uFileEntryNumber = 0,
        };
        Assert.Equal(0, Error(cb => Service.StartUEUndeleteFilesCallType(Restore(files[1].lFileRecordNumber), cb)));
        Assert.Equal("remnant", File.ReadAllText(r.At("out/report.doc")));
        Assert.True(File.Exists(r.At("freespace/C/old/report.doc")));
        Assert.Equal(2, Error(cb => Service.StartUEUndeleteFilesCallType(Restore(files[1].lFileRecordNumber + 1), cb)));
    }

    [Fact]
    public void WipeStartProgressCancel_AndASecondVolumeRefused()
    {
        using var r = new Root("C", "D");
        SetEnv("UNDELETE_STANDIN_WIPE_MS", "1000");
        try
        {
            int Start(string volume) => Error(cb => Service.StartWipeFreeSpaceCallType(new WipeFreeSpaceInputData { ComputerName = "", VolumeName = volume }, cb));
            List<GetWipeProgOutputData> Progress() => Run(cb => Service.StartCtlGetWipeProgCallType("", cb), Recs<GetWipeProgOutputData>()).All<GetWipeProgOutputData>();

            Assert.Equal(0, Start("Local Disk (C:)"));
            Assert.NotEqual(0, Start("Local Disk (D:)"));
            var job = Progress().Single();
            Assert.Equal("Local Disk (C:)", job.wcVolSpec);
            Assert.InRange(DateTime.FromFileTime((long)job.ullStartTime), Root.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            var percents = new List<uint>();
            for (var jobs = Progress(); jobs.Count > 0 && percents.Count < 100; Thread.Sleep(100), jobs = Progress()) percents.Add(jobs.Single().ulPercentDone);
            Assert.Equal(percents.Order(), percents);
            Assert.True(percents.Last() > percents.First());

            Assert.Equal(0, Start("Local Disk (D:)"));
            var next = Progress().Single();
            Assert.True(next.wipeJobId > job.wipeJobId);
            WipeFreeSpaceCancelInput Cancel = new() { ComputerName = "", wipeId = next.wipeJobId };
            Assert.Equal(0, Error(cb => Service.StartCtlCancelManualWipeCallType(Cancel, cb)));
            Assert.Empty(Progress());
            Assert.Equal(87, Error(cb => Service.StartCtlCancelManualWipeCallType(Cancel, cb)));
        }
        finally { SetEnv("UNDELETE_STANDIN_WIPE_MS", "3000"); }
    }

    [Fact]
    public void SharesCreateListReconnectDisconnect_AndUnknownShares()
    {
        using var r = new Root("C");
        List<(string, string, uint)> Shares(List<Piece> p) => p.All<RemoteShareOutputData>().Select(s => (s.ComputerName, s.ShareName, s.IsConnected)).ToList();
        List<Piece> Create(string path) => Run(cb => Service.StartCreateNewRemoteShareCallType(
            new CreateNewRemoteShareInputData { DisplayAs = "Team docs", Path = path, UseName = "u", Password = "p" }, cb), Recs<RemoteShareOutputData>());
        List<Piece> Reconnect(string name) => Run(cb => Service.StartReconnectRemoteShareCallType(
            new ReconnectRemoteShareInputData { ComputerName = "fileserver", ShareName = name }, cb), Recs<RemoteShareOutputData>());
        int Disconnect() => Error(cb => Service.StartDisconnectRemoteShareCallType(new DisconnectRemoteShareInputData { ComputerName = "fileserver", ShareName = "Team docs" }, cb));
        List<Piece> List() => Run(cb => Service.StartGetConnectedRemoteSharesCallType("", cb), Recs<RemoteShareOutputData>());

        var share = ("fileserver", "Team docs", 1u);
        Assert.Equal([share], Shares(Create(@"\\fileserver\docs")));
        Assert.Equal(87, Create(null).Single().Error);
        Assert.Contains(share, Shares(List()));
        Assert.Equal([share], Shares(Reconnect("Team docs")));
        Assert.Equal(67, Reconnect("nope").Single().Error);
        Assert.Equal(0, Disconnect());
        Assert.Equal(67, Disconnect());
        Assert.DoesNotContain(share, Shares(List()));
    }

    [Fact]
    public void PushInstallResults_AndACancelledItemNeverRuns()
    {
        var results = new BlockingCollection<PIData>();
        var gate = new ManualResetEventSlim();
        string Pc() => "pc-" + Guid.NewGuid().ToString("N")[..8];
        PIData Item(string pc, string user, InstallActions action) =>
            new() { computerName = pc, userName = user, pwd = "pw", action = action, callBack = d => results.Add(d) };
        PIData Next() { Assert.True(results.TryTake(out var d, 10000)); return d; }

        // The worker runs items one by one and calls back on its own thread; holding it in the first
        // callback lets the rest be queued (and one cancelled) before it goes on.
        var first = Item(Pc(), "", InstallActions.DOINSTALL_PRO);
        first.callBack = d => { results.Add(d); gate.Wait(10000); };
        Service.AddPushinstallWorkItem(first);
        Assert.Same(first, Next());

        string pc = Pc(), later = Pc();
        var items = new[]
        {
            Item(pc, @"corp\admin", InstallActions.DOINSTALL_PRO), Item(pc, @"corp\admin", InstallActions.DOINSTALL_CLIENT),
            Item(Pc(), @"corp\admin", InstallActions.DOREMOVE), Item(later, @"corp\admin", InstallActions.DOINSTALL_SERVER),
            Item(later, @"corp\admin", InstallActions.DOINSTALL_SERVER),
        };
        foreach (var item in items) Service.AddPushinstallWorkItem(item);
        Service.CancelPushinstall(items[3].installHandle);
        gate.Set();

        var order = new[] { first, Next(), Next(), Next(), Next() };
        Assert.Equal([first, items[0], items[1], items[2], items[4]], order);
        Assert.Equal([InstallResults.NEEDCRED, InstallResults.INTSALL_SUCCESS, InstallResults.ALREADY_INSTALLED,
            InstallResults.NOPRODUCTTOREMOVE, InstallResults.INTSALL_SUCCESS], order.Select(d => d.result));
        Assert.Equal(InstallResults.UNKNOWNFAILURE, items[3].result);
        Assert.Empty(results);
    }
}
