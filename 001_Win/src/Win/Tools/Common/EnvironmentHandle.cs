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
