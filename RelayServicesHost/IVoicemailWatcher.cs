/*
 * Contract for starting, stopping and checking an exposed FileSystemWatcher and reading its
 * WatcherSettings.
 */
using System.IO;


namespace RelayServicesHost
{
    public interface IVoicemailWatcher
	{
		FileSystemWatcher watcher { get; set; }
		void StartWatcher();
		void StopWatcher();
		bool IsWatching();
		WatcherSettings GetWatcherSettings();
	}
}
