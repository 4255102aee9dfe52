/*
 * Exposes a settable PhoneSystem handle named ps alongside a Connect method.
 */
using TCX.Configuration;

namespace RelayServicesHost
{
    public interface ITcxUtilities
    {
        PhoneSystem ps { get; set; }
        void Connect();
    }
}
