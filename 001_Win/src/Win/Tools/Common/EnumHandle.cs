/*
 * Parses enum names case-insensitively without throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Tools
{
    public static class EnumHandle
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParse<T>(string strEnum, out T eEnum)
        {
            eEnum = default(T);
            // Also rejects a T that is not an enum, so the out value is default(T) and the result
            // is false.
            if (String.IsNullOrEmpty(strEnum) || !typeof(T).IsEnum)
            {
                return false;
            }

            try
            {
                // Enum.Parse also accepts numeric text and comma-joined names, so "5" succeeds
                // even when no member has value 5.
                eEnum = (T)Enum.Parse(typeof(T), strEnum, true);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
