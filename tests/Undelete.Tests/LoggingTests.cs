using Priritix.Logging;
using Xunit;

namespace Undelete.Tests;

/// <summary>The log both parts write through (-LogLevel sets its level).</summary>
public class LoggingTests
{
    [Fact]
    public void WritesToTheNamedFileFilteredByLevel()
    {
        var path = Path.Combine(Path.GetTempPath(), "undelete-log-" + Guid.NewGuid().ToString("N"), "UndeleteUI.log");
        LogHelper.InitLogFile(path, LogLevel.Warning, "Undelete", 0);
        try
        {
            LogHelper.Log(LogLevel.Debug, "debug line");
            LogHelper.Log("info line");
            LogHelper.Log(LogLevel.WARN, "warning line");
            LogHelper.Log(new InvalidOperationException("inner cause"), "failed");
            LogHelper.LogLevel = LogLevel.Trace;
            LogHelper.Log(LogLevel.TRACE, "trace line");
        }
        finally
        {
            LogHelper.Close();
        }
        LogHelper.Log(LogLevel.Error, "after close");

        var text = File.ReadAllText(path);
        Assert.DoesNotContain("debug line", text);
        Assert.DoesNotContain("info line", text);
        Assert.Contains("warning line", text);
        Assert.Contains("System.InvalidOperationException: inner cause", text);
        Assert.Contains("trace line", text);
        Assert.DoesNotContain("after close", text);
    }
}
