// Undelete.API example: lists the recovery-bin volumes (call 38), searches the first one for deleted
// files (call 13) and restores one of them (call 2) into the folder given on the command line.
// Here it runs against the engine stand-in in stubs/engine, on the root folder named by
// UNDELETE_STANDIN_ROOT; an empty root gets a small demo bin.
using System.Runtime.InteropServices;
using Undelete.API;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: ApiExample <folder to restore into>");
    return 2;
}
string root = Environment.GetEnvironmentVariable("UNDELETE_STANDIN_ROOT");
if (string.IsNullOrEmpty(root))
{
    Console.Error.WriteLine("Set UNDELETE_STANDIN_ROOT to the stand-in's root folder (see README.md).");
    return 2;
}
if (!Directory.Exists(Path.Combine(root, "bin")))
    LayOutDemoBin(root);
// Service reads COMPUTERNAME as soon as it is first used.
if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("COMPUTERNAME")))
    Environment.SetEnvironmentVariable("COMPUTERNAME", Environment.MachineName);

var (error, volumes) = Call(cb => Service.StartGetRecoveryBinListCallType("", cb),
    (p, i) => Marshal.PtrToStringBSTR(Marshal.ReadIntPtr(p, i * IntPtr.Size)));
Console.WriteLine($"GetRecoveryBinList (38): error {error}, volumes: {string.Join(", ", volumes)}");
if (volumes.Count == 0)
    return 1;

var filter = new GetDeletedFileListInputData
{
    ComputerName = "", ParentDirectory = volumes[0], IncludeSubfolder = 1, FileNameFilter = "*",
    ApplicationNameFilter = "", OwnedBy = "",
};
(error, var files) = Call(cb => Service.StartSearchBinCallType(filter, cb),
    (p, i) => Marshal.PtrToStructure<GetDeletedFileListOutputData>(p + i * Marshal.SizeOf<GetDeletedFileListOutputData>()));
Console.WriteLine($"SearchBin (13) in {volumes[0]}: error {error}, {files.Count} file(s)");
foreach (var f in files)
    Console.WriteLine($"  {f.FileName}  {f.Size} bytes, {f.NumVersion} version(s), deleted {f.DateDeleted}, from {f.OriginalLocation}");
if (files.Count == 0)
    return 1;

var file = files[0];
var restore = new RestoreFileInputData
{
    ComputerName = "", FileName = file.FileName, RecoveryBinDirectory = file.RecoveryBinDirectory,
    TargetLocation = Path.GetFullPath(args[0]) + @"\", FileState = file.FileState, FileDeletedTime = file.uDeletedDate,
};
(error, var restored) = Call(cb => Service.StartRescueFileList([restore], cb),
    (p, i) => Marshal.PtrToStructure<RestoreFileOutputData>(p));
Console.WriteLine($"RescueFile (2) {restored.Single().FileName} -> {Path.GetFullPath(args[0])}: error {error}");

Service.Shutdown();
return error == 0 ? 0 : 1;

// Starts a request and waits for its last piece; the callback only copies the records.
static (int Error, List<T> Records) Call<T>(Func<HandleCallBackData, uint> start, Func<IntPtr, int, T> read)
{
    var records = new List<T>();
    int error = 0;
    using var done = new ManualResetEventSlim();
    start(d =>
    {
        if (d.errorCode != 0) error = d.errorCode;
        for (int i = 0; i < d.uiCntStruct && d.output != IntPtr.Zero; i++) records.Add(read(d.output, i));
        if (d.bComplete == 1) done.Set();
    });
    if (!done.Wait(10000))
        throw new TimeoutException("no reply from the engine");
    return (error, records);
}

// volumes/C is drive C:; bin/C/<folder>/<name>;<FILETIME of deletion> is a deleted file in its recovery bin.
static void LayOutDemoBin(string root)
{
    Directory.CreateDirectory(Path.Combine(root, "volumes", "C", "Users", "demo"));
    string bin = Directory.CreateDirectory(Path.Combine(root, "bin", "C", "Users", "demo")).FullName;
    void Deleted(string name, DateTime when, string text) => File.WriteAllText(Path.Combine(bin, $"{name};{when.ToFileTimeUtc()}"), text);
    Deleted("report.docx", DateTime.Now.AddDays(-2), "first draft");
    Deleted("report.docx", DateTime.Now.AddHours(-1), "final report");
    Deleted("holiday.jpg", DateTime.Now.AddHours(-5), "not really a picture");
    Console.WriteLine($"Laid out a demo bin in {root}");
}
