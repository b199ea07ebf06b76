using System;

public static partial class UIHelpers
{
    /// <summary>
    /// A countdown clock for a duration: its whole seconds written as GetTimeRemaining(int) does.
    /// </summary>
    public static string GetTimeRemaining(TimeSpan span)
    {
        return GetTimeRemaining(span.IntSeconds());
    }
}
