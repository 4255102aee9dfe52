/*
 * Shows an installer's log in a window with Install, Uninstall and Close buttons. Log messages,
 * which may come from a worker thread, are posted back to the window's thread. Each action runs on
 * the thread pool with the buttons disabled, and its exceptions are logged instead of thrown. When
 * the command line names an action, that action starts once the window is shown, and the window
 * closes afterwards whatever the outcome.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using FenriTia.Install;

namespace VoIPToys.Install.UI
{
    /// <summary>
    /// The installer's window: the log of what the installer does, with Install, Uninstall and
    /// Close buttons. A command line with ACTION=INSTALL or ACTION=UNINSTALL runs that action at
    /// once and closes the window when it is done.
    /// </summary>
    public class InstallerFormBase : Form
    {
        private readonly FenriTiaInstaller installer;
        private readonly TextBox log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        /// <summary>
        /// Right-to-left flow puts the first control added, Close, at the right edge, so the order
        /// of the Add calls below sets the button order.
        /// </summary>
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
        private readonly CheckBox runApp = new CheckBox { Text = "Open the application when done", AutoSize = true };

        public InstallerFormBase(FenriTiaInstaller installer)
        {
            this.installer = installer;
            Text = installer.ApplicationName + " Setup";
            // Messages logged before the window has a handle are not shown in the text box, though
            // they still reach the log file.
            installer.Logged += message => BeginInvokeIfCreated(() => log.AppendText(message + Environment.NewLine));
            var close = new Button { Text = "Close", AutoSize = true };
            close.Click += (s, e) => Close();
            buttons.Controls.Add(close);
            buttons.Controls.Add(NewActionButton("Uninstall", installer.Uninstall));
            buttons.Controls.Add(NewActionButton("Install", installer.Install));
            runApp.Visible = installer.ShowRunAppOnComplete;
            buttons.Controls.Add(runApp);
            Controls.Add(log);
            Controls.Add(buttons);
            if (!string.IsNullOrEmpty(installer.CommandLineTenantNameToInstall))
                Controls.Add(new Label { Text = "Tenant: " + installer.CommandLineTenantNameToInstall, Dock = DockStyle.Top, AutoSize = true });
            // Shown fires after the handle exists, so messages from the automatic run reach the
            // text box.
            Shown += async (s, e) =>
            {
                if (installer.RequestedAction == null) return;
                // Any action other than UNINSTALL, including an unknown value, runs Install.
                await Run(installer.RequestedAction == "UNINSTALL" ? (Action)installer.Uninstall : installer.Install);
                // The window closes even after a failure, because Run logs exceptions instead of
                // rethrowing them.
                Close();
            };
        }

        private void BeginInvokeIfCreated(Action action)
        {
            // BeginInvoke needs a window handle, so messages are dropped until the handle exists.
            if (IsHandleCreated) BeginInvoke(action);
        }

        private Button NewActionButton(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            // Run catches the action's exceptions itself, so none escape this async event handler
            // to the message loop.
            button.Click += async (s, e) => await Run(action);
            return button;
        }

        /// <summary>Runs the action off the window's thread, with the buttons disabled meanwhile.</summary>
        private async Task Run(Action action)
        {
            // Disabling the panel disables every button and the checkbox in it, so no second
            // action can start while one runs.
            buttons.Enabled = false;
            try
            {
                await Task.Run(action);
                // The application is opened only after the action finishes without an exception,
                // and only when the box is checked.
                if (runApp.Checked) System.Diagnostics.Process.Start("http://localhost:8800");
            }
            catch (Exception ex)
            {
                installer.Log("ERROR: " + ex.Message);
            }
            finally
            {
                buttons.Enabled = true;
            }
        }
    }
}
