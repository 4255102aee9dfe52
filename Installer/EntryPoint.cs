/*
 * Starts the installer window on a single-threaded apartment thread and passes it the command-line
 * arguments.
 */
using System;
using System.Windows.Forms;

namespace Installer
{
    static class EntryPoint
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new InstallForm(args));
        }
    }
}
