using System;

namespace NORNEZA.Utility
{
    public static class LogHelper
    {
        /// <summary>
        /// Writes the message, with the time, as a line of the program's error output.
        /// </summary>
        public static void Error(string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} ERROR {message}");
        }
    }
}
