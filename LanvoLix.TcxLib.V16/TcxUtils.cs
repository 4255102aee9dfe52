/*
 * Builds a license object from the phone system's configuration root and returns it typed as
 * object, throwing when its data cannot be loaded.
 */
using System;
using TCXLicenseWrapper;

namespace LanvoLix.TcxLib.V16
{
    public class TcxUtils
    {
        public static object GetLicenseObject()
        {
            var l = new License(TCX.Configuration.PhoneSystem.Root);
            // A false result means the license data could not be read.
            if (l.LoadLicense())
            {
                return l;
            }
            else
            {
                throw new Exception("Unable to read license data on pbx");
            }
        }
    }
}
