using System.Collections.Concurrent;
using Undelete.API;
using Xunit;

namespace Undelete.Tests;

/// <summary>Push-install, which only the library does (no program job makes it).</summary>
public class MachineTests
{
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
