using System.Runtime.InteropServices;
using Undelete.API;
using Xunit;
using static Undelete.Tests.Engine;

namespace Undelete.Tests;

/// <summary>Licence, settings and the lists kept by the engine.</summary>
public class SettingsTests
{
    static UndeleteLicenseData Licence(string computer) =>
        Run(cb => Service.StartGetLicensingInfoCallType(computer, cb), Recs<UndeleteLicenseData>()).All<UndeleteLicenseData>().Single();

    static void AssertExpiredTrial(UndeleteLicenseData l) =>
        Assert.Equal((1u, 1u, 2u, 0u, "10.0.0"), (l.isTrial, l.isExpired, l.UDEdition, l.TrialDaysRemaining, l.VersionString));

    [Fact]
    public void LicenceIsAnExpiredTrial()
    {
        using var r = new Root("C");
        AssertExpiredTrial(Licence(""));
    }

    [Fact]
    public void LogonToAnotherComputerThenItsLicence()
    {
        using var r = new Root("C");
        var pc = "farpc-" + Guid.NewGuid().ToString("N")[..8];
        int Logon(string password) => Error(cb => Service.StartConnectRemoteMachineCallType(
            new RemoteConnectInput { ComputerName = pc, UserName = @"corp\admin", Password = password }, cb));

        Assert.Equal(5, Error(cb => Service.StartGetLicensingInfoCallType(pc, cb)));
        Assert.Equal(1326, Logon(""));
        Assert.Equal(5, Error(cb => Service.StartGetLicensingInfoCallType(pc, cb)));
        Assert.Equal(0, Logon("secret"));
        AssertExpiredTrial(Licence(pc));
    }

    [Fact]
    public void SettingsComputedFromVolumes_SaveThenRead_AndTheServiceCache()
    {
        using var r = new Root("C", "D");
        PropertyInputData Read() => Run(cb => Service.StartGetPropertyCallTypeRaw("", cb), Recs<PropertyInputData>()).All<PropertyInputData>().Single();

        var s = Read();
        Assert.Equal(2u, s.NumOfDrives);
        Assert.Matches(@"^<1\|\d+\|\d+\|\d+\|\d+\|0\|0\|0\|0\|0\|Local Disk \(C:\)><1(\|\d+){9}\|Local Disk \(D:\)>$", s.IndividualDriveSettings);

        s.computerName = "LOCALHOST";
        s.CommonBinPath = @"\\server\bin";
        s.NumOfFileVersion = 9;
        s.SavedFileVersionsList = "doc|xls";
        s.NumOfSavedVersions = 2;
        s.NumOfDrives = 1;
        s.IndividualDriveSettings = "<0|5|100|6|200|1|7|0|1|0|Local Disk (C:)>";
        Assert.Equal(0, Error(cb => Service._StartSetPropertyCallType(Guid.NewGuid(), s, cb)));
        Assert.Equal(s, Read());

        var cached = Service.GetCurrentProperty("");
        Assert.Equal((1u, 9u, @"\\server\bin"), (cached.initialized, cached.NumOfFileVersion, cached.CommonBinPath));
        Assert.Equal(["doc", "xls"], cached.SavedFileVersionsList);
        var drive = cached.IndividualDriveSettings.Single();
        Assert.Equal(("Local Disk (C:)", 200ul, 7u), (drive.DriveLabel, drive.VolumeTotalSize, drive.TimedPurgePeriod));
    }

    static int SaveExclusions(uint count, params string[] list) => Error(cb => Service.StartSetNewExclusionListCallType(Guid.NewGuid(),
        new ExclusionListInputData { ComputerName = "", NumOfExclusions = count, pExclusionList = string.Join("|", list) }, cb));

    static object Exclusions() => Run(cb => Service.StartGetCurrentExclusionListCallType("", cb), Strings).Single().Data;

    [Fact]
    public void ExclusionsRoundTrip_AndACountMismatch()
    {
        using var r = new Root("C");
        Assert.Equal(0, SaveExclusions(3, @"\*\*.tmp", @"C:\temp\", @"\cache\*\"));
        Assert.Equal([@"\*\*.tmp", @"C:\temp\", @"\cache\*\"], (List<string>)Exclusions());
        Assert.Equal(87, SaveExclusions(3, "a", "b"));
        Assert.Equal(3, ((List<string>)Exclusions()).Count);
    }

    [Fact]
    public void ExtensionStateFollowsTheExclusionList()
    {
        using var r = new Root("C");
        Assert.Equal(0, Error(cb => Service.StartSetFileExtensionCallType(Guid.NewGuid(), new SetFileExtensionInputData
        { ComputerName = "LOCALHOST", NumOfFileExtensions = 2, pFileExtensionList = "<.LOG|Log files|2><.TMP|Temporary files|2>" }, cb)));
        List<(string, string, uint)> Extensions() => Run(cb => Service.StartGetFileExtensionCallType("", cb), Recs<SetFileExtensionOutputData>())
            .All<SetFileExtensionOutputData>().Select(e => (e.FileExtension, e.Description, e.uExcludeState)).ToList();

        SaveExclusions(1, @"\*\*.tmp");   // the form the program writes
        Assert.Equal([(".LOG", "Log files", 0u), (".TMP", "Temporary files", 1u)], Extensions());
        SaveExclusions(2, @"\*\*.tmp", @"\**.LOG");
        Assert.Equal([1u, 1u], Extensions().Select(e => e.Item3));
    }

    [Fact]
    public void AppFiltersSaveThenRead()
    {
        using var r = new Root("C");
        var saved = Run(cb => Service.StartSetApplicationFiltersList(
            new ApplicationExtensionInputData { ComputerName = null, ExtensionList = "<Docs|doc|txt><Pictures|jpg>" }, cb)).Single();
        Assert.Equal((50u, 1u, 0), (saved.Call, saved.Complete, saved.Error));   // the reply to 50 reaches its callback
        var text = Run(cb => Service.StartGetApplicationExtensionList("", cb), d => Marshal.PtrToStringUTF8(d.output)).Single().Data;
        Assert.Equal("<Docs|doc|txt><Pictures|jpg>", text);
    }
}
