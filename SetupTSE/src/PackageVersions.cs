/*
 * Holds the kit and installer version numbers that setup code reads.
 */
using System;

namespace SetupTSE
{
    public static class PackageVersions
    {
        public static Version KitVersion = new Version("1.5.1.1047");
        public static Version InstallerVersion = new Version("1.5.0.24");
    }
}
