using System;

namespace EVVONEX.Core.Text
{
    /// <summary>
    /// Warning lines of the application, written to the standard output.
    /// </summary>
    public static class Log
    {
        public static void Warning(string message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }
}
