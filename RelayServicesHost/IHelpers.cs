/*
 * Contract for detecting the OS platform and writing one setting into a section of a settings
 * file, appsettings.json by default.
 */
using System.Runtime.InteropServices;

namespace RelayServicesHost
{
    public interface IHelpers
    {
        OSPlatform GetPlatform();

        void UpdateAppSettings(string section, string settingName, string settingValue, string FileName = "appsettings.json");

    }
}
