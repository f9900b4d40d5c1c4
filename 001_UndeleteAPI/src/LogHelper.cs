using System;
using System.IO;

namespace Priritix.Logging
{
	/// <summary>
	/// Levels from the most to the least severe. A message is written when its level is not less
	/// severe than LogHelper.LogLevel. Names that differ only in spelling (Debug and DEBUG, Trace and
	/// TRACE, Warning and WARN) are the same level.
	/// </summary>
	public enum LogLevel
	{
		MajorError = 0,
		Error = 1,
		Warning = 2,
		WARN = Warning,
		Info = 3,
		Debug = 4,
		DEBUG = Debug,
		DEBUG_0 = 5,
		Trace = 6,
		TRACE = Trace,
		Verbose = 7,
		Inner = 8
	}

	/// <summary>
	/// Writes timestamped lines to the log file named by InitLogFile. Until InitLogFile has run, and
	/// after Close, messages are dropped. Logging never throws to its caller.
	/// </summary>
	public static class LogHelper
	{
		private static readonly object SyncObject = new object();
		private static StreamWriter _writer;
		private static string _eventLogSource;
		private static int _eventLogEventId;

		public static LogLevel LogLevel { get; set; } = LogLevel.Info;

		/// <summary>
		/// Opens (or appends to) the log file, creating its folder, and sets the level. The event log
		/// source and id are written in the file's start line.
		/// </summary>
		public static void InitLogFile(string logFilePath, LogLevel level, string eventLogSource, int eventLogEventId)
		{
			lock (SyncObject)
			{
				Close();
				LogLevel = level;
				_eventLogSource = eventLogSource;
				_eventLogEventId = eventLogEventId;
				try
				{
					string folder = Path.GetDirectoryName(Path.GetFullPath(logFilePath));
					Directory.CreateDirectory(folder);
					_writer = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
				}
				catch (Exception)
				{
					_writer = null;
				}
			}
			Log(LogLevel.Info, string.Format("Log started ({0}, event {1})", _eventLogSource, _eventLogEventId));
		}

		public static void Log(string message)
		{
			Log(LogLevel.Info, message);
		}

		public static void Log(LogLevel level, string message)
		{
			if (level > LogLevel)
			{
				return;
			}

			lock (SyncObject)
			{
				if (_writer == null)
				{
					return;
				}
				try
				{
					_writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
				}
				catch (Exception)
				{
				}
			}
		}

		public static void Log(Exception ex, string message)
		{
			Log(LogLevel.Error, message + Environment.NewLine + GetExceptionStackTrace(ex));
		}

		/// <summary>
		/// The type, message and stack trace of the exception and of each inner exception.
		/// </summary>
		public static string GetExceptionStackTrace(Exception ex)
		{
			var text = new System.Text.StringBuilder();
			for (Exception current = ex; current != null; current = current.InnerException)
			{
				if (current != ex)
				{
					text.AppendLine("Inner exception:");
				}
				text.AppendLine(current.GetType().FullName + ": " + current.Message);
				text.AppendLine(current.StackTrace);
			}
			return text.ToString();
		}

		public static void LogSystemInfo()
		{
			Log(LogLevel.Info, string.Format("OS: {0}, 64-bit: {1}, runtime: {2}, machine: {3}, culture: {4}",
				Environment.OSVersion, Environment.Is64BitProcess, Environment.Version,
				Environment.MachineName, System.Globalization.CultureInfo.CurrentCulture.Name));
		}

		public static void Close()
		{
			lock (SyncObject)
			{
				if (_writer != null)
				{
					_writer.Dispose();
					_writer = null;
				}
			}
		}
	}
}
