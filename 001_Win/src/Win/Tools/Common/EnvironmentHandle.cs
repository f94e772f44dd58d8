/*
 * Classifies the running Windows version once, at type initialisation, into an OSVersion value
 * that the property returns. Environment.OSVersion.Version is compared against known major/minor
 * thresholds from highest to lowest. Non-NT platforms and NT versions below 5.1 stay None.
 */
using System;
using System.Runtime.CompilerServices;

namespace Tools
{
    public static class EnvironmentHandle
    {
        private static Version _xpVersion;
        private static Version _vistaVersion;
        private static Version _win7Version;
        private static Version _win8Version;
        private static Version _win81Version;
        private static Version _win10Version;
        private static OSVersion _OSVersion;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static EnvironmentHandle()
        {
            _xpVersion = new Version(5, 1, 0, 0);
            _vistaVersion = new Version(6, 0, 0, 0);
            _win7Version = new Version(6, 1, 0, 0);
            _win8Version = new Version(6, 2, 0, 0);
            _win81Version = new Version(6, 3, 0, 0);
            _win10Version = new Version(10, 0, 0, 0);

            _OSVersion = Tools.OSVersion.None;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Version vVersion = Environment.OSVersion.Version;
                // The order must stay descending: 6.1.7601 fails the 10.0, 6.3 and 6.2 tests and
                // stops at 6.1, giving Win7. Testing XP first would label every later version XP.
                if (vVersion >= _win10Version) _OSVersion = Tools.OSVersion.Win10;
                else if (vVersion >= _win81Version) _OSVersion = Tools.OSVersion.Win81;
                else if (vVersion >= _win8Version) _OSVersion = Tools.OSVersion.Win8;
                else if (vVersion >= _win7Version) _OSVersion = Tools.OSVersion.Win7;
                else if (vVersion >= _vistaVersion) _OSVersion = Tools.OSVersion.Vista;
                else if (vVersion >= _xpVersion) _OSVersion = Tools.OSVersion.XP;
            }
        }

        public static OSVersion OSVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _OSVersion;
            }
        }
    }
}
