using System;

namespace EVVONEX.Core.Text
{
    /// <summary>
    /// Error lines of the application, written to the standard error output.
    /// </summary>
    public static class AppDebug
    {
        public static void LogError(string message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }
}
