using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Undelete.API;
using Xunit;

// Service and the engine stand-in are process-global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Undelete.Tests;

/// <summary>One reply piece, copied inside the callback.</summary>
public sealed record Piece(int Error, object Data);

public static class Engine
{
    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>Sets a variable for the native getenv too (Environment.SetEnvironmentVariable does not reach it).</summary>
    public static void SetEnv(string name, string value)
    {
        setenv(name, value, 1);
        Environment.SetEnvironmentVariable(name, value);
    }

    [ModuleInitializer]
    internal static void Init()
    {
        // Service reads COMPUTERNAME in its static constructor.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("COMPUTERNAME")))
            Environment.SetEnvironmentVariable("COMPUTERNAME", Environment.MachineName);
    }

    /// <summary>Starts a request the way the program does and waits for its bComplete==1 piece.</summary>
    public static List<Piece> Run(Func<HandleCallBackData, uint> start, Func<OutDataStruct, object> read = null)
    {
        var pieces = new List<Piece>();
        var done = new ManualResetEventSlim();
        Exception error = null;
        start(d =>
        {
            try
            {
                var data = read != null && d.output != IntPtr.Zero ? read(d) : null;
                lock (pieces) pieces.Add(new Piece(d.errorCode, data));
            }
            catch (Exception e) { error = e; }
            if (d.bComplete == 1) done.Set();
        });
        Assert.True(done.Wait(10000), "no final piece");
        Assert.Null(error);
        return pieces;
    }

    public static int Error(Func<HandleCallBackData, uint> start) => Run(start).Single().Error;

    public static Func<OutDataStruct, object> Recs<T>() => d =>
        Enumerable.Range(0, (int)d.uiCntStruct).Select(i => Marshal.PtrToStructure<T>(d.output + i * Marshal.SizeOf<T>())).ToList();

    /// <summary>The records of every piece of a reply.</summary>
    public static List<T> All<T>(this List<Piece> pieces) => pieces.SelectMany(p => (List<T>)p.Data ?? new List<T>()).ToList();
}

/// <summary>A stand-in root in its own temporary folder: volumes/, bin/ and freespace/.</summary>
public sealed class Root : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "undelete-test-" + Guid.NewGuid().ToString("N"));
    public static readonly DateTime Now = DateTime.Now;

    public Root(params string[] volumes)
    {
        foreach (var v in volumes) Directory.CreateDirectory(At("volumes/" + v));
        Engine.SetEnv("UNDELETE_STANDIN_ROOT", Dir);
    }

    public string At(string rel) => Path.Combine(Dir, rel);

    public string Put(string rel, string content = "x")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(At(rel)));
        File.WriteAllText(At(rel), content);
        return At(rel);
    }

    /// <summary>Puts a deleted file in the bin; returns its deletion FILETIME.</summary>
    public ulong Deleted(string folder, string name, DateTime when, string content = "x")
    {
        var ft = (ulong)when.ToFileTimeUtc();
        Put($"bin/{folder}/{name};{ft}", content);
        return ft;
    }

    public string[] Files(string rel) => Directory.Exists(At(rel)) ? Directory.GetFiles(At(rel)).Select(Path.GetFileName).Order().ToArray() : [];

    public void Dispose()
    {
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
