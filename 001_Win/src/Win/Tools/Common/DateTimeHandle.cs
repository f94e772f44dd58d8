/*
 * Returns the local current time, read afresh on each access.
 */
using System;

namespace Tools
{
    public static class DateTimeHandle
    {
        public static DateTime Now { get { return DateTime.Now; } }
    }
}
