/*
 * Gives each type a logger that writes one line per call to standard output. The line holds the
 * local time to the millisecond, the level, the type's short name and the message, such as "...
 * INFO DBUpgrade - message".
 */
using System;

namespace Torritix.SupportAssist.Client.Logger
{
    /// <summary>
    /// Hands out loggers that write one line a call to standard output.
    /// </summary>
    public static class LogManager
    {
        public static ILogger GetLogger(Type type)
        {
            // Every call makes a new logger. type.Name carries no namespace.
            return new ConsoleLogger(type.Name);
        }

        private sealed class ConsoleLogger : ILogger
        {
            private readonly string _name;

            public ConsoleLogger(string name)
            {
                _name = name;
            }

            public void Debug(string message) => Write("DEBUG", message);
            public void Info(string message) => Write("INFO", message);
            public void Error(string message) => Write("ERROR", message);

            private void Write(string level, string message)
            {
                // DateTime.Now is local time, not UTC.
                Console.Out.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {_name} - {message}");
            }
        }
    }
}
