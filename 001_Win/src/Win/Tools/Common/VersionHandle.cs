/*
 * Parses version strings; null or empty input stands for the running OS version.
 */
using System;
using System.Runtime.CompilerServices;

namespace Tools
{
    public static class VersionHandle
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Version Parse(String strVersion)
        {
            if (String.IsNullOrEmpty(strVersion))
            {
                // Because of this substitution, empty input never fails and yields the OS version.
                strVersion = Environment.OSVersion.Version.ToString();
            }
            // System.Version needs two to four numeric parts, so "1" or "a.b" throws.
            return new Version(strVersion);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParse(String strVersion, out Version ver)
        {
            try
            {
                // Any parse exception becomes a false result with ver set to null.
                ver = Parse(strVersion);
                return true;
            }
            catch (Exception)
            {
                ver = null;
                return false;
            }
        }
    }
}
