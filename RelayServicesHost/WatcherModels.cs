/*
 * Plain data types for the watchers, plus a helper that splits a FileSystemWatcher event's
 * relative name into a leading folder segment and a file name.
 */
using System;
using System.IO;

namespace RelayServicesHost
{
    public class WatcherFileInfo
    {
        public string Extension { get; set; }
        public string FileName { get; set; }
        public string EventType { get; set; }
    }

    public class WatcherSettings
    {
        public string Path { get; set; }
        public string Filter { get; set; }
        public bool IncludeSubdirectories { get; set; }
        public bool Enabled { get; set; }
    }
    
    public class WatcherHelpers
    {
        /// <summary>
        /// Splits e.Name on a backslash, or else on a forward slash, putting the first segment in
        /// Extension and the second in FileName; a name with no separator gives an empty Extension.
        /// Example: 101\msg.xml gives 101 and msg.xml. Deeper segments are dropped, and any
        /// exception yields an object with unset fields.
        /// </summary>
        public static WatcherFileInfo ParseFileSystemEventArgs(FileSystemEventArgs e)
        {
            WatcherFileInfo newFile = new WatcherFileInfo();

            try
            {
                string[] s = new string[2];

                string a = string.Empty;
                string b = string.Empty;

                if (e.Name.Contains(@"\"))
                    s = e.Name.Split(@"\");
                else if (e.Name.Contains("/"))
                    s = e.Name.Split("/");
                else
                {
                    s[0] = string.Empty;
                    s[1] = e.Name;
                }
                    
                if (s != null)
                {
                    a = s[0];
                    b = s[1];
                }

                newFile.Extension = a;
                newFile.FileName = b;
                newFile.EventType = e.ChangeType.ToString();

            }
            catch (Exception)
            {

            }

            return newFile;
        }
    }
}
