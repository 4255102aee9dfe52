/*
 * Holds compile-time string constants for the relay service: product identity, a key registration
 * address and configuration file paths.
 */
namespace RelayServicesHost
{
    public static class ProjectConstants
    {
        public const string ProductName = "3CX PbxUtilities Relay Service";
        public const string REGISTERKEYURL = "http://keymanager3.licensing.example/Api/RegisterKey";
        /// <summary>
        /// These Windows paths match except for the drive letter: C, D and E.
        /// </summary>
        public const string IniFilePathWin = "C:\\Program Files\\3CX Phone System\\Bin\\3CXPhoneSystem.ini";
        public const string IniFilePathWin2 = "D:\\Program Files\\3CX Phone System\\Bin\\3CXPhoneSystem.ini";
        public const string IniFilePathWin3 = "E:\\Program Files\\3CX Phone System\\Bin\\3CXPhoneSystem.ini";
        /// <summary>
        /// The first and third Linux paths differ only in Bin versus bin, which are separate
        /// directories on case-sensitive file systems.
        /// </summary>
        public const string IniFilePathLnx = "/var/lib/3cxpbx/Bin/3CXPhoneSystem.ini";
        public const string IniFilePathLnx2 = "/usr/lib/3cxpbx/3CXPhoneSystem.ini";
        public const string IniFilePathLnx3 = "/var/lib/3cxpbx/bin/3CXPhoneSystem.ini";

        // Don't change this
        public const string PBX = "16.0";
        public const string ProductCode = "3CXRELAYCV16";
        public const string ProductVersion = "V16";
    }
}
