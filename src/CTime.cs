/*
 * Converts between the current UTC time and whole seconds counted from the Unix epoch, and from
 * such a count back to a UTC DateTime.
 */
using System;

namespace SystemCore
{
    public static class CTime
    {
        public static int GetNowTimeStamp()
        {
            TimeSpan elapsed = (System.DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            // The cast drops the fraction, so 12.9 elapsed seconds gives 12.
            return (int)elapsed.TotalSeconds;
        }

        public static DateTime GetDateTime(int timeStamp)
        {
            return (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(timeStamp);
        }
    }
}
