using System;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class ExtensionUtility
    {
        /// <summary>
        /// True for "true" in any case and for "1", as the installer writes flags; else false.
        /// </summary>
        public static bool GetBoolValueFromString(string value)
        {
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToUnixTimeStamp(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Waits for the task without the caller's context and returns its result.
        /// </summary>
        public static T GetAsyncResult<T>(this Task<T> task)
        {
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
