/*
 * Contract for a listener with Start and an explicit Dispose; it does not derive from IDisposable.
 */
using TCX;
using TCX.Configuration;

namespace RelayServicesHost
{
	public interface ITcxListener
	{
		void Start();
		void Dispose();
	}
}
