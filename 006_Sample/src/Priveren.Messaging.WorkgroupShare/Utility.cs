using System;

namespace Priveren.Messaging.WorkgroupShare
{
    /// <summary>
    /// Static class to hold some common utility functions.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Since appointments are by default considered to be local, and our SQL provider uses database time (which is GMT & therefore depends on appointment timestamps being local),
        /// we need to check for daylight savings times & see if these times are during DST, and, if so, subtract one hour so that things don't get jumbled.
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static DateTime? FixUTC_DST(DateTime? dateTime)
        {
            // Null passes through as null.
            if (dateTime != null)
            {
                // A value inside local daylight saving time, such as 14:00, comes back as 13:00.
                // Values outside it are returned unchanged.
                if (dateTime.Value.IsDaylightSavingTime())
                    return dateTime.Value.AddHours(-1);
                else
                    return dateTime;
            }

            return null;
        }
    }
}
