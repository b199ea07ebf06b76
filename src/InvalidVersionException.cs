using System;

/// <summary>
/// Thrown when a stream holds a version newer than, or outside the range of, what the reader knows.
/// </summary>
public class InvalidVersionException : Exception
{
    public InvalidVersionException(string message) : base(message)
    {
    }
}
