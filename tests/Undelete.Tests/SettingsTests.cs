using Undelete.API;
using Xunit;
using static Undelete.Tests.Engine;

namespace Undelete.Tests;

/// <summary>The library's settings cache, which no program job reads.</summary>
public class SettingsTests
{
    [Fact]
    public void TheServiceCacheParsesTheSettingsLastRead()
    {
        using var r = new Root("C", "D");
        PropertyInputData Read() => Run(cb => Service.StartGetPropertyCallTypeRaw("", cb), Recs<PropertyInputData>()).All<PropertyInputData>().Single();

        var s = Read();
        s.computerName = "LOCALHOST";
        s.CommonBinPath = @"\\server\bin";
        s.NumOfFileVersion = 9;
        s.SavedFileVersionsList = "doc|xls";
        s.NumOfSavedVersions = 2;
        s.NumOfDrives = 1;
        s.IndividualDriveSettings = "<0|5|100|6|200|1|7|0|1|0|Local Disk (C:)>";
        Assert.Equal(0, Error(cb => Service._StartSetPropertyCallType(Guid.NewGuid(), s, cb)));
        Read();

        var cached = Service.GetCurrentProperty("");
        Assert.Equal((1u, 9u, @"\\server\bin"), (cached.initialized, cached.NumOfFileVersion, cached.CommonBinPath));
        Assert.Equal(["doc", "xls"], cached.SavedFileVersionsList);
        var drive = cached.IndividualDriveSettings.Single();
        Assert.Equal(("Local Disk (C:)", 200ul, 7u), (drive.DriveLabel, drive.VolumeTotalSize, drive.TimedPurgePeriod));
    }
}
