using System.Globalization;
using Undelete.API;
using Xunit;
using static Undelete.Tests.Engine;

namespace Undelete.Tests;

/// <summary>The recovery bin: listing, searching, restoring and deleting.</summary>
public class BinTests
{
    static readonly DateTime HourAgo = Root.Now.AddHours(-1);

    static GetDeletedFileListInputData Filter(string parent, string pattern, bool sub, ulong seconds = 0, string app = "") => new()
    {
        ComputerName = "", ParentDirectory = parent, FileNameFilter = pattern, IncludeSubfolder = sub ? 1u : 0u,
        TimeFilter = seconds, ApplicationNameFilter = app, OwnedBy = "", DeletedBy = null,
        SearchEntireComputer = parent == "" ? 1u : 0u,
    };

    static List<Piece> Search(GetDeletedFileListInputData filter) =>
        Run(cb => Service.StartSearchBinCallType(filter, cb), Recs<GetDeletedFileListOutputData>());

    [Fact]
    public void VolumesWithABin()
    {
        using var r = new Root("C", "D", "E");
        r.Deleted("C/docs", "a.txt", HourAgo);
        r.Deleted("D", "b.txt", HourAgo);
        var names = (List<string>)Run(cb => Service.StartGetRecoveryBinListCallType(Environment.MachineName, cb), Strings).Single().Data;
        Assert.Equal(["Local Disk (C:)", "Local Disk (D:)"], names);
    }

    [Fact]
    public void BinFolders()
    {
        using var r = new Root("C");
        r.Deleted("C/docs (2)/sub", "a.txt", HourAgo);
        r.Deleted("C/music", "b.mp3", HourAgo);
        List<string> Folders(string parent) => (List<string>)Run(cb => Service.StartGetDirectoryListCallType(
            new GetDirectoryListInputData { ComputerName = "", ParentDirectory = parent }, cb), Strings).Single().Data;
        Assert.Equal(["docs (2)", "music"], Folders("Local Disk (C:)"));
        Assert.Equal(["sub"], Folders("Local Disk (C:)/DOCS (2)"));
        Assert.Equal(3, Error(cb => Service.StartGetDirectoryListCallType(new GetDirectoryListInputData { ParentDirectory = @"Local Disk (C:)\nope" }, cb)));
    }

    [Fact]
    public void SearchTheBinByFolderSubfoldersAndPattern()
    {
        using var r = new Root("C", "D");
        for (int i = 0; i < 250; i++) r.Deleted("C/many", $"f{i:000}.txt", HourAgo);
        r.Deleted("C/docs", "report.doc", Root.Now.AddDays(-2), "old");
        var newest = r.Deleted("C/docs", "report.doc", HourAgo, "newest");
        r.Deleted("C/docs/sub", "deep.doc", Root.Now.AddDays(-10));
        r.Deleted("D", "x.doc", HourAgo);

        var many = Search(Filter(@"Local Disk (C:)\many", "*", false));
        Assert.Equal([100u, 100u, 50u], many.Select(p => p.Count));
        Assert.Equal([0u, 0u, 1u], many.Select(p => p.Complete));
        Assert.Equal(250, many.All<GetDeletedFileListOutputData>().Select(f => f.FileName).Distinct().Count());

        var docs = Search(Filter("Local Disk (C:)/docs", "*.DOC", true)).All<GetDeletedFileListOutputData>().OrderBy(f => f.FileName).ToList();
        Assert.Equal(["deep.doc", "report.doc"], docs.Select(f => f.FileName));
        var report = docs[1];
        Assert.Equal(("2", "6", newest, @"C:\docs", @"Local Disk (C:)\docs"),
            (report.NumVersion, report.Size, report.uDeletedDate, report.OriginalLocation, report.RecoveryBinDirectory));
        Assert.Equal(HourAgo.ToString("yyyy-MM-dd HH:mm:ss"), report.DateDeleted);
        Assert.True(DateTime.TryParse(report.DateModified, CultureInfo.InvariantCulture, out _));

        Assert.Equal(["report.doc"], Search(Filter("Local Disk (C:)/docs", "*.doc", false)).All<GetDeletedFileListOutputData>().Select(f => f.FileName));
        // All local drives, deleted in the last 24 hours.
        Assert.Equal(["report.doc", "x.doc"], Search(Filter("", "*.doc", true, 86400)).All<GetDeletedFileListOutputData>().Select(f => f.FileName).Order());

        var none = Search(Filter("", "nothing*", true)).Single();
        Assert.Equal((0u, 1u, 0), (none.Count, none.Complete, none.Error));
    }

    [Fact]
    public void CancelledSearchEnds()
    {
        using var r = new Root("C");
        r.Deleted("C", "a.txt", HourAgo);
        SetEnv("UNDELETE_STANDIN_DELAY_MS", "300");
        try
        {
            // The proxy's cancel keeps the callback, so the terminal piece arrives.
            var end = Run(cb => Service.StartSearchBinCallType(Filter("", "*", true), cb), afterStart: h => Proxy.CancelOperation("", h)).Single();
            Assert.Equal((0u, 1u, 1223), (end.Count, end.Complete, end.Error));
        }
        finally { SetEnv("UNDELETE_STANDIN_DELAY_MS", "50"); }
    }

    [Fact]
    public void RestoreToOriginalPlaceAndToAFolder_AndAFileNotInTheBin()
    {
        using var r = new Root("C");
        var oldest = r.Deleted("C/docs", "a.txt", Root.Now.AddHours(-2), "old");
        var newest = r.Deleted("C/docs", "a.txt", HourAgo, "new");
        r.Deleted("C/docs", "b.txt", HourAgo, "bee");
        RestoreFileInputData Item(string name, string target) =>
            new() { ComputerName = "", FileName = name, RecoveryBinDirectory = @"Local Disk (C:)\docs", TargetLocation = target };

        var pieces = Run(cb => Service.StartRescueFileList([Item("a.txt", ""), Item("b.txt", r.At("out/x") + @"\"), Item("gone.txt", "")], cb),
            Recs<RestoreFileOutputData>());

        Assert.Equal([0u, 0u, 1u], pieces.Select(p => p.Complete));
        Assert.Equal([0, 0, 2], pieces.Select(p => p.Error));
        Assert.Equal(["a.txt", "b.txt", "gone.txt"], pieces.All<RestoreFileOutputData>().Select(o => o.FileName));
        Assert.Equal((long)newest, pieces.All<RestoreFileOutputData>()[0].FileDeletedTime);
        Assert.Equal("new", File.ReadAllText(r.At("volumes/C/docs/a.txt")));
        Assert.Equal("bee", File.ReadAllText(r.At("out/x/b.txt")));
        Assert.Equal([$"a.txt;{oldest}"], r.Files("bin/C/docs"));
    }

    [Fact]
    public void DeleteFromBin_AVersionThenAllVersions()
    {
        using var r = new Root("C");
        var v1 = r.Deleted("C/docs", "a.txt", Root.Now.AddHours(-3));
        var v2 = r.Deleted("C/docs", "a.txt", Root.Now.AddHours(-2));
        var v3 = r.Deleted("C/docs", "a.txt", HourAgo);
        r.Deleted("C/docs", "b.txt", HourAgo);
        DeleteRecoveryBinFileInputData Item(string name, uint fromVersions, ulong time) => new()
        { ComputerName = "", FileName = name, RecoveryBinDirectory = @"Local Disk (C:)\docs", IsFromVersionWindow = fromVersions, FileDeletedTime = (long)time };

        var pieces = Run(cb => Service.StartDeleteFileList([Item("a.txt", 1, v2), Item("b.txt", 0, 0)], cb), Recs<DeleteRecoveryBinFileOutputData>());
        Assert.Equal([(0, "a.txt"), (0, "b.txt")], pieces.Select(p => (p.Error, ((List<DeleteRecoveryBinFileOutputData>)p.Data)[0].FileName)));
        Assert.Equal([$"a.txt;{v1}", $"a.txt;{v3}"], r.Files("bin/C/docs"));

        Assert.Equal(0, Error(cb => Service.StartDeleteFileList([Item("a.txt", 0, 0)], cb)));
        Assert.Empty(r.Files("bin/C/docs"));
    }

    [Fact]
    public void DeleteBinFolder()
    {
        using var r = new Root("C");
        r.Deleted("C/docs/sub", "a.txt", HourAgo);
        var input = new DeleteRecoveryBinDirectoryInputData { ComputerName = "", ParentDirectory = @"Local Disk (C:)\docs" };
        Assert.Equal(0, Error(cb => Service.StartDeleteDirectoryCallType(input, cb)));
        Assert.False(Directory.Exists(r.At("bin/C/docs")));
        Assert.Equal(3, Error(cb => Service.StartDeleteDirectoryCallType(input, cb)));
    }

    [Fact]
    public void RestoreBinFolderToOriginalPlaceAndToAFolder()
    {
        using var r = new Root("C");
        r.Deleted("C/p1", "a.txt", Root.Now.AddHours(-2), "old");
        r.Deleted("C/p1", "a.txt", HourAgo, "new");
        r.Deleted("C/p1/sub", "b.txt", HourAgo);
        r.Deleted("C/p2/sub", "c.txt", HourAgo);
        uint Restore(string folder, string target) => (uint)Error(cb => Service.StartRecoverDirectoryCallType(
            new RestoreDirectoryInputData { ComputerName = "", ParentDirectory = folder, TargetLocation = target, IncludeSubDir = 1 }, cb));

        Assert.Equal(0u, Restore(@"Local Disk (C:)\p1", ""));
        Assert.Equal("new", File.ReadAllText(r.At("volumes/C/p1/a.txt")));
        Assert.True(File.Exists(r.At("volumes/C/p1/sub/b.txt")));
        Assert.Equal(0u, Restore("Local Disk (C:)/p2", r.At("out") + @"\"));
        Assert.True(File.Exists(r.At("out/p2/sub/c.txt")));
        Assert.Empty(r.Files("bin/C/p2/sub"));
        Assert.Equal(3u, Restore(@"Local Disk (C:)\nope", ""));
    }

    [Fact]
    public void EmptyAllBinsWithProgress()
    {
        using var r = new Root("C", "D");
        r.Deleted("C/docs", "a.txt", HourAgo);
        r.Deleted("D", "b.txt", HourAgo);
        var pieces = Run(cb => Service.StartEmptyRecycleBinCallType("", cb), Recs<EmptyRecycleBinOutputData>());
        Assert.Equal([("Local Disk (C:)", 50u, 0u), ("Local Disk (D:)", 100u, 0u), ("Local Disk (D:)", 100u, 1u)],
            pieces.Select(p => (((List<EmptyRecycleBinOutputData>)p.Data)[0].VolumeLabel, ((List<EmptyRecycleBinOutputData>)p.Data)[0].uPercentDone, p.Complete)));
        Assert.Empty(Directory.GetFiles(r.At("bin"), "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void VersionsNewestFirst()
    {
        using var r = new Root("C");
        var times = new[] { 3, 1, 2 }.Select(h => r.Deleted("C/docs", "a.txt", Root.Now.AddHours(-h))).OrderDescending().ToList();
        r.Deleted("C/docs", "b.txt", HourAgo);
        foreach (var name in new[] { @"Local Disk (C:)\docs\a.txt", @"C:\docs\A.TXT" })
        {
            var v = Run(cb => Service.StartGetVersionHistoryCallType(new GetFileVersionsInputData { ComputerName = "", FileName = name }, cb),
                Recs<GetFileVersionsOutputData>()).All<GetFileVersionsOutputData>();
            Assert.Equal(times, v.Select(x => x.uDeletedDate));
            Assert.All(v, x => Assert.Equal(("a.txt", @"Local Disk (C:)\docs"), (x.FileName, x.RecoveryBinPath)));
        }
    }

    [Fact]
    public void TopDocumentTypesCountedFromTheBin()
    {
        using var r = new Root("C");
        r.Deleted("C/docs", "a.doc", HourAgo);
        r.Deleted("C/docs", "a.doc", Root.Now.AddHours(-2));
        r.Deleted("C/docs", "b.txt", HourAgo);
        r.Deleted("C/docs/sub", "c.DOC", HourAgo);
        r.Deleted("C", "d.jpg", HourAgo);
        r.Deleted("C", "e.zip", HourAgo);
        Assert.Equal(0, Error(cb => Service.StartSetApplicationFiltersList(
            new ApplicationExtensionInputData { ExtensionList = "<Docs|doc|txt><Pictures|jpg|png><Music|mp3>" }, cb)));
        var counts = Run(cb => Service.StartGetTopDocumentTypesCallType("", cb), Recs<ApplicationStatisticsOutputData>()).All<ApplicationStatisticsOutputData>();
        Assert.Equal([("Docs", 3u), ("Pictures", 1u)], counts.Select(c => (c.AppName, c.NumOfFiles)));
        // The same application filter narrows a search.
        Assert.Equal(3, Search(Filter("", "*", true, 0, "Docs")).All<GetDeletedFileListOutputData>().Count);
    }

    [Fact]
    public void UnknownCallGetsError50()
    {
        using var r = new Root("C");
        var p = Run(cb => Service.StartGetVolumeInfoListCallType("", cb)).Single();
        Assert.Equal((49u, 1u, 50), (p.Call, p.Complete, p.Error));
    }
}
