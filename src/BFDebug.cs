/*
 * Collects debugging helpers behind one static class. Failed asserts print the message and a
 * formatted stack to the console, then pass both to ClientAssertCallback when one is set. Log
 * channels live in a list whose index is the channel id, alongside a bit mask of watched channels.
 * Every Log method is Conditional on ENABLE_BF_LOG, so its calls vanish unless that symbol is
 * defined where they are compiled. Device output keeps recent lines as one newline-joined string
 * in PlayerPrefs, trimmed to the limit in RTSData.ProtoGlobals.
 */
#define ENABLE_BF_PROFILER

using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using EVVONEX.PELMEVEL.RTS;
using EVVONEX.PELMEVEL.RTS.ProtoData;

// Command agnostic logging.
[SuppressMessage("ReSharper", "IdentifierTypo")]	// EVVONEX
[SuppressMessage("ReSharper", "IdentifierTypo")]	// GFL
[SuppressMessage("ReSharper", "InconsistentNaming")] // RTS
public static class BFDebug
{
	// CALLBACKS.
	
	/// <summary>
	/// Called when the client throws an assert.
	/// </summary>
	public static ClientAssertDelegate ClientAssertCallback;
	/// <summary>
	/// Callback used to display the assert message box.
	/// </summary>
	public static AssertMessageBoxDelegate AssertMessageBoxCallback;

	// STATE.

	static List<BFLog> sLogChannels;
	/// <summary>
	/// Created on first StoreEntry and read back by GetLogEntries; null until then.
	/// </summary>
	static List<BFLogEntry> sLogEntries;
	/// <summary>
	/// Bit n set means channel n is watched, so this start value watches channels 0 to 27.
	/// </summary>
	static int sLogFilter = 0x0FFFFFFF;
	/// <summary>
	/// -1 means no server channel; LogServer and LogServerError write nothing until a valid channel
	/// index is set here.
	/// </summary>
	static int sServerChannel = -1;
	/// <summary>
	/// -1 stands for no known player and is what LogServer prints in that case.
	/// </summary>
	static long sPlayerBfid = -1;

	// ASSERTS.
	
	static void AssertImpl(bool condition, string message, Exception exception = null, bool call_callback = true)
	{
		if (!condition)
		{
			// Skipping two frames drops AssertImpl and the Assert overload that called it, so the
			// trace starts at the caller; an exception supplies its own throw-site trace instead,
			// and true keeps file and line data.
			var trace = exception == null ? new StackTrace(2, true) : new StackTrace(exception, true);
			var stack = ExtractFormattedStackTrace(trace);
            System.Console.WriteLine(message);
            System.Console.WriteLine();
            System.Console.WriteLine(stack);
			// The console output above happens either way; only the callback depends on it being
			// set and on call_callback.
			if (ClientAssertCallback != null && call_callback)
			{
				var exception_string = string.Format("ClientAssert: {0}\n{1}", message, stack);
				ClientAssertCallback(exception_string);
			}
		}
	}

	// FORMAT ASSERTS.

	public static void Assert(bool condition)
	{
		AssertImpl(condition, "Assert Failed");
	}

	public static void Assert(string message)
	{
		AssertImpl(false, message);
	}

	public static void Assert(bool condition, string message)
	{
		AssertImpl(condition, message);
	}

	public static void Assert(string format, params object[] args)
	{
		AssertImpl(false, string.Format(format, args));
	}

	public static void Assert(bool condition, string format, params object[] args)
	{
		// Formatting only on failure spares the string.Format cost for asserts that pass.
		if (!condition)
		{
			AssertImpl(false, string.Format(format, args));
		}
	}

	// EXCEPTION ASSERTS.

	/// <summary>
	/// Used when you need to provide an exception stack trace with the assert.
	/// </summary>
	public static void AssertWithException(bool condition, string message, Exception exception, bool call_callback)
	{
		AssertImpl(condition, message, exception);
	}

	/// <summary>
	/// Used when you need to provide an exception stack trace with the assert.
	/// </summary>
	public static void AssertWithException(string message, Exception exception, bool call_callback)
	{
		// With call_callback false the assert is still printed; only ClientAssertCallback is
		// skipped.
		AssertImpl(false, message, exception, call_callback);
	}

	// LOGS.

	public static bool EnableBfLog
	{
		get { return false; }
	}

	public static void SetPlayerBfid(RTSSimulation simulation)
	{
		// Only an RTSBuilderSim carries a BFID; any other simulation, including null, resets the
		// id to -1.
		sPlayerBfid = simulation is RTSBuilderSim builder_sim ? builder_sim.BFID : -1;
	}

	public static void SetPlayerBfid(long bfid)
	{
		// Every negative id collapses to -1, the no-player value.
		sPlayerBfid = bfid >= 0 ? bfid : -1;
	}

	public static int AddLogChannel(ChannelTypes channelType, string channelName, string filename = null)
	{
		if (sLogChannels == null)
		{
			sLogChannels = new List<BFLog>();
		}

		// The id is the index the channel is about to take, so channels get 0, 1, 2 in
		// registration order.
		var channel = sLogChannels.Count;

		var bf_log = new BFLog();

		switch (channelType)
		{
			// A type without a case here keeps a BFLog with default fields, so its path is null as
			// well.
			case ChannelTypes.SmartConsole:     bf_log.InitAsSmartConsole(channel, channelName); break;
		}

		sLogChannels.Add(bf_log);
		return channel;
	}

	public static void SetServerChannel(int channel)
	{
		sServerChannel = channel;
	}	

	public static void AddChannelToWatch(int channel)
	{
		// C# masks an int shift count to its low five bits, so channel 32 sets bit 0 and channel
		// 31 sets the sign bit.
		sLogFilter |= 1 << channel;
	}

	public static void AddChannelsToWatch(int[] channels)
	{
		for (var a = 0; a < channels.Length; ++a)
		{
			AddChannelToWatch(channels[a]);
		}
	}

	public static void RemoveChannelToWatch(int channel)
	{
		// The bit is subtracted only when set, which makes the subtraction act as a clear; with
		// mask 0b101, removing channel 1 leaves 0b101 unchanged.
		if ((sLogFilter & (1 << channel)) != 0)
		{
			sLogFilter -= 1 << channel;
		}
	}

	public static void RemoveChannelsToWatch(int[] channels)
	{
		for (var a = 0; a < channels.Length; ++a)
		{
			RemoveChannelToWatch(channels[a]);
		}
	}

	public static void SetLogMask(int mask)
	{
		sLogFilter = mask;
	}

	/// <summary>
	/// Because of Conditional, the call and its argument evaluation are dropped unless
	/// ENABLE_BF_LOG is defined at the call site; this file defines only ENABLE_BF_PROFILER.
	/// </summary>
	[Conditional("ENABLE_BF_LOG")]
	public static void Log(int channel, BFLogType type, string format, params object[] args)
	{
		var fmt = string.Format(format, args);
	}

	[Conditional("ENABLE_BF_LOG")]
	public static void Log(int channel, BFLogType type, string message)
	{
		switch (type)
		{
			case BFLogType.Info:
				break;
			case BFLogType.Warning:
				break;
			case BFLogType.Error:
				break;
		}
	}
	
	[Conditional("ENABLE_BF_LOG")]
	public static void Log(int channel, string format, params object[] args)
	{
		var fmt = string.Format(format, args);
	}

	[Conditional("ENABLE_BF_LOG")]
	public static void Log(int channel, string message)
	{
		if (sLogChannels != null)
		{
			// channel must be an id returned by AddLogChannel; the List indexer throws for any
			// other value.
			var log = sLogChannels[channel];

			// Only channels with a file path are written, and SmartConsole channels have none.
			if (log.mFilepath != null)
			{
				LogToFile(log, message);
			}
		}
	}
	
	[Conditional("ENABLE_BF_LOG")]
	public static void LogWarning(int channel, string format, params object[] args)
	{
		string message;
		message = string.Format(format, args);
	}

	[Conditional("ENABLE_BF_LOG")]
	public static void LogWarning(int channel, string message)
	{
		// The console line is printed before any channel lookup, so it appears even when no
		// channels are registered.
		DumpToWarningConsole(message);
		
		if (sLogChannels != null)
		{
			var log = sLogChannels[channel];
			// Warnings set the same mHasError flag that errors do.
			log.mHasError = true;

			if (log.mFilepath != null)
			{
				LogToFile(log, message);
			}
		}
	}

	[Conditional("ENABLE_BF_LOG")]
	public static void LogError(int channel, string format, params object[] args)
	{
		string message;
		message = string.Format(format, args);
	}

	[Conditional("ENABLE_BF_LOG")]
	public static void LogError(int channel, string message)
	{
		DumpToErrorConsole(message);

		if (sLogChannels != null)
		{
			var log = sLogChannels[channel];
			log.mHasError = true;

			if (log.mFilepath != null)
			{
				LogToFile(log, message);
			}
		}
	}

	[Conditional("ENABLE_BF_LOG")]
	public static void LogServer(string format, params object[] args)
	{
		var formatted = string.Format(format, args);
	}

	[Conditional("ENABLE_BF_LOG")]
    public static void LogServer(string message)
	{
		var bfid = sPlayerBfid;
		// Example result: "BFID 42.  msg  [time]", with the time in UTC.
		message = string.Format("BFID {0}.  {1}  [{2}]", bfid, message, DateTime.UtcNow);

		if (sLogChannels != null)
		{
			if (sServerChannel >= 0)
			{
				// Guards the indexer below: the server channel must also be registered, not only
				// non-negative.
				if (sLogChannels.Count > sServerChannel)
				{
					var log = sLogChannels[sServerChannel];

					if (log.mFilepath != null)
					{
						LogToFile(log, message);	
					}
				}
			}
		}
	}

	[Conditional("ENABLE_BF_LOG")]
	public static void LogServerError(string format, params object[] args)
	{
		string message;
		message = string.Format(format, args);
	}

	[Conditional("ENABLE_BF_LOG")]
	public static void LogServerError(string message)
	{
		// Printed before the checks below, so it shows even when no server channel is set.
		DumpToErrorConsole(message);
		
		if (sLogChannels != null)
		{
			if (sServerChannel >= 0)
			{
				if (sLogChannels.Count > sServerChannel)
				{
					var log = sLogChannels[sServerChannel];

					if (log.mFilepath != null)
					{
						LogToFile(log, message);	
					}
				}
			}
		}
	}

	[Conditional("ENABLE_BF_LOG")]
	static void StoreEntry(BFLog log, string message, bool isError = false)
	{
		if (sLogEntries == null)
		{
			sLogEntries = new List<BFLogEntry>();
		}

		// Entries are appended in call order, and their timestamps are taken as offsets from
		// AppStart.
		sLogEntries.Add(new BFLogEntry(log.mChannel, message, isError));
	}

	static void DumpToConsole(string message)
	{
        System.Console.WriteLine(message);
	}

	static void DumpToWarningConsole(string message)
	{
        System.Console.WriteLine("BFDebugLog WARNING: {0}", message);
	}

	static void DumpToErrorConsole(string message)
	{
        System.Console.WriteLine("BFDebugLog ERROR: {0}", message);
	}

	[Conditional("ENABLE_BF_LOG")]
	static void LogToFile(BFLog log, string message)
	{
	}

	public static List<BFLog> GetLogs()
	{
		return sLogChannels;	
	}

	public static List<BFLogEntry> GetLogEntries(int startIndex)
	{
		if (sLogEntries != null)
		{
			if (sLogEntries.Count > startIndex)
			{
				if (startIndex >= 0)
				{
					// With 5 entries and startIndex 3, GetRange copies entries 3 and 4 into a new
					// list; negative or past-the-end indexes fall through to null.
					var remainingEntries = sLogEntries.Count - startIndex;

					return sLogEntries.GetRange(startIndex, remainingEntries);	
				}
			}
		}

		return null;
	}

	public static int GetLastEntryID()
	{
		// Count is the index the next entry will take, so passing this value to GetLogEntries
		// later returns only newer entries.
		return sLogEntries == null ? -1 : sLogEntries.Count;
	}

	/// <summary>
	/// Set once when BFDebug is first initialised; every BFLogEntry timestamp is measured from it.
	/// </summary>
	public static DateTime AppStart { get; private set; } = DateTime.UtcNow;

    public static string ExtractFormattedStackTrace(System.Diagnostics.StackTrace trace)
	{
		const int cDefaultBuilderSize = 512;
		if (trace == null)
			return "<null-stack-trace>";

		var sb = new StringBuilder(cDefaultBuilderSize);

		var frames = trace.GetFrames();
		foreach (var frame in frames)
		{
			var method = frame.GetMethod();
			// Frames without a method or declaring type are left out instead of printing partial
			// lines.
			if (method == null) continue;

			var classType = method.DeclaringType;
			if (classType == null) continue;

			var namespaceName = classType.Namespace;
			if (!string.IsNullOrEmpty(namespaceName))
			{
				sb.Append(namespaceName);
				sb.Append(".");
			}

			sb.Append(classType.Name);
			sb.Append(":");
			sb.Append(method.Name);
			// Each frame becomes "Namespace.Class:Method(Type1, Type2)", listing parameter type
			// names only.
			sb.Append("(");

			var firstArg = true;

			var args = method.GetParameters();
			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach (var arg in args)
			{
				if (firstArg)
				{
					firstArg = false;
				}
				else
				{
					sb.Append(", ");
				}

				sb.Append(arg.ParameterType.Name);
			}

			sb.Append(")");

			var filename = frame.GetFileName();
			if (filename != null)
			{
				filename = filename.Replace('\\', '/');
				var i = filename.IndexOf( "Assets/");
				if (i != -1)
				{
					// "C:\proj\Assets\Scripts\A.cs" becomes "Scripts/A.cs"; paths without
					// "Assets/" are kept whole after slash normalising.
					filename = filename.Substring(i + "Assets/".Length);
				}

				sb.Append(" (");
				sb.Append(filename);
				var line = frame.GetFileLineNumber();
				// Line numbers of zero or below mean none is known, so only the file is shown.
				if (line > 0)
				{
					sb.Append(":");
					sb.Append(line);
				}

				sb.Append(")");
			}

			sb.AppendLine();
		}

		return sb.ToString();
	}

	[Conditional("ENABLE_BF_DEBUGMEM")]
	public static void DebugMem(string name, BinaryReader reader, ref long position)
	{
		var now = reader.BaseStream.Position;
        // Prints the bytes read since the previous call, right-aligned in eight characters, then
        // advances position so consecutive calls measure consecutive sections.
        System.Console.WriteLine(string.Format("{0,8}: {1}", now - position, name));
		position = now;
	}

	// DEVICE OUTPUT.

	public static string DeviceOutputLines
	{
		get { return UnityEngine.PlayerPrefs.GetString("DebugDeviceOutputLines", null); }
		set { UnityEngine.PlayerPrefs.SetString("DebugDeviceOutputLines", value); }
	}

	public static bool DeviceOutputEnabled
	{
		// The flag is stored as 1 or 0 because PlayerPrefs has no boolean type.
		get { return UnityEngine.PlayerPrefs.GetInt("DebugDeviceOutputEnabled", 0) > 0; }
		set { UnityEngine.PlayerPrefs.SetInt("DebugDeviceOutputEnabled", value ? 1 : 0); }
	}

	public static int DeviceOutputLinesCount
	{
		get
		{
			var count = 0;
			var lines = DeviceOutputLines;
			if (string.IsNullOrEmpty(lines))
			{
				return count;
			}

			var start = 0;
			int end;
			// Counts newline-terminated, non-empty segments: "a\n\nb\n" gives 2 because the empty
			// segment is skipped, and text after the last '\n' is not counted.
			while ((end = lines.IndexOf('\n', start)) > 0)
			{
				if (end - start > 0)
				{
					++count;
				}

				start = end + 1;
			}

			return count;
		}
	}

	public static void DeviceOutputTrimLines(int lineCount)
	{
		var lines = DeviceOutputLines;
		if (string.IsNullOrEmpty(lines))
		{
			return;
		}

		var cut = -1;
		var start = 0;
		int end;
		// Advances cut past each of the first lineCount newlines; for "a\nb\nc\n" and lineCount 1,
		// cut becomes 2 and the result is "b\nc\n".
		while ((end = lines.IndexOf('\n', start)) > 0 && lineCount-- > 0)
		{
			cut = end + 1;
			start = end + 1;
		}

		// When nothing was found or every line was cut, the stored output is cleared to null.
		if (cut > 0 && cut < lines.Length)
		{
			DeviceOutputLines = lines.Remove(0, cut);
		}
		else
		{
			DeviceOutputLines = null;
		}
	}

	public static void ClearDeviceOutput()
	{
		DeviceOutputLines = null;
	}

	public static void LogDeviceOutput(string output)
	{
		if (!DeviceOutputEnabled)
		{
			return;
		}

		// Appending a terminator makes every call count as exactly one line for
		// DeviceOutputLinesCount.
		if (!output.EndsWith("\n"))
		{
			output += "\n";
		}

		var lines = DeviceOutputLines ?? string.Empty;
		lines += output;
		DeviceOutputLines = lines;

		// Without loaded data or globals there is no limit to apply, so the text is kept
		// untrimmed.
		if (RTSData.LoadedData == null)
		{
			return;
		}

		var globals = RTSData.ProtoGlobals;
		if (globals == null)
		{
			return;
		}

		var count = DeviceOutputLinesCount;
		if (count <= globals.DebugDeviceOutputMaxLines)
		{
			return;
		}

		// With a limit of 10 and 11 stored lines, the single oldest line is removed.
		DeviceOutputTrimLines(count - globals.DebugDeviceOutputMaxLines);
	}

	public static void LogDeviceOutput(string format, params object[] args)
	{
		// Checking first skips formatting when output is disabled.
		if (!DeviceOutputEnabled)
		{
			return;
		}

		var output = string.Format(format, args);
		LogDeviceOutput(output);
	}

	public static void DeviceOutputTest()
	{
		DeviceOutputEnabled = true;
		ClearDeviceOutput();

		var globals = RTSData.ProtoGlobals;
		for (var line = 1; line <= globals.DebugDeviceOutputMaxLines + 1; ++line)
		{
			LogDeviceOutput("Line {0}", line);
		}
	}

	// TYPES.

	public sealed class BFLog
	{
		public int mChannel;
		public string mChannelName;
		public bool mDeleteAtSessionStart;
		public bool mFileDeleted;
		public string mFilepath;
		public bool mHasError;
		public bool mStore;

		public void InitAsSmartConsole(int channel, string channelName)
		{
			mChannel = channel;
			mChannelName = channelName;
			mFilepath = null;
			mDeleteAtSessionStart = false;
			mFileDeleted = false;
			// EnableBfLog always returns false, so new channels start with mStore off.
			mStore = EnableBfLog;
			mHasError = false;
		}
	}

	public sealed class BFLogEntry
	{
		private const int cFramesToSkipDefault = 3;

		readonly int mChannel;
		readonly string mMessage;
		readonly TimeSpan mTimeStamp;

		public BFLogEntry(int channel, string message, bool isError = false)
		{
			mChannel = channel;
			mMessage = message;
			mTimeStamp = DateTime.UtcNow - AppStart;
		}

		public int GetChannel()
		{
			return mChannel;
		}

		public string GetString(bool showTimeStamp = true)
		{
			if (showTimeStamp)
			{
				// 5.5 seconds after AppStart prints "[005.500] message".
				return string.Format("[{0:000.000}] {1}", mTimeStamp.TotalSeconds, mMessage);
			}

			return mMessage;
		}
	}

	public delegate void AssertMessageBoxDelegate(string message, string callstack, int hashCode, Action<bool> callback);

	public enum ChannelTypes
	{
		SmartConsole = 0,
	}

	public delegate void ClientAssertDelegate(string exception);
}
