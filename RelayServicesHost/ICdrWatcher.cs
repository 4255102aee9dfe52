/*
 * Contract for starting, stopping and checking a FileSystemWatcher, which it exposes along with
 * its WatcherSettings.
 */
using System.IO;

namespace RelayServicesHost
{
    public interface ICdrWatcher
    {
        FileSystemWatcher watcher { get; set; }
        void StartWatcher();
        void StopWatcher();
        bool IsWatching();
        WatcherSettings GetWatcherSettings();
    }
}
