/*
 * Wraps the phone system root in a license object and returns it as a plain object only once its
 * license data loads.
 */
using System;
using TCX.Configuration;

namespace LanvoLix.TcxLib.V18
{
    public class TcxUtils
    {
        public static object GetLicenseObject()
        {
            object retval;
            var license = new TCXLicenseWrapper.License((IPhoneSystem)PhoneSystem.Root);
            // A false result from LoadLicense throws, so callers never receive an unloaded
            // license.
            if (license.LoadLicense())
            {
                retval = license;
            }
            else
            {
                throw new Exception("Unable to read license data on pbx");
            }

            return retval;
        }
    }

}
