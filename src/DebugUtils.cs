/*
 * Forwards each Assert overload unchanged to the matching BFDebug.Assert overload, so failures are
 * printed and reach ClientAssertCallback; the trace then starts at DebugUtils.Assert.
 */
#define ENABLE_BF_PROFILER

public static class DebugUtils
{
	public static void Assert(bool condition)
	{
		BFDebug.Assert(condition);
	}

	public static void Assert(string message)
	{
		BFDebug.Assert(message);
	}

	public static void Assert(bool condition, string message)
	{
		BFDebug.Assert(condition, message);
	}

	public static void Assert(string format, params object[] args)
	{
		BFDebug.Assert(format, args);
	}

	public static void Assert(bool condition, string format, params object[] args)
	{
		BFDebug.Assert(condition, format, args);
	}
}
