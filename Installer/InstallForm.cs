/*
 * Defines the installer window and a static holder for settings values kept as strings. The window
 * passes a relay-services installer, built from the command-line arguments, to its base form and
 * adds only its own size and icon. The settings holder is filled by the installer's pre-install
 * read of an earlier install's JSON files. The post-install restore reads it back and writes those
 * values into the newly unpacked files. Because its members are static, the values carry over
 * between those two steps only within the same process.
 */
namespace Installer
{
    using System.Drawing;
    using VoIPToys.Install;
    using VoIPToys.Install.UI;
    using System.Windows.Forms;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Configuration.Json;

    /// <summary>
    /// All install behaviour comes from the base form and the installer object handed to it; this
    /// class sets only layout, size and icon.
    /// </summary>
    public class InstallForm : InstallerFormBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The installer object is built from the raw arguments while the base constructor is being
        /// called, so it exists before InitializeComponent runs.
        /// </summary>
        public InstallForm(string[] args)
            : base(new RelayServicesInstaller(args))
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The null check matters because no designer components are created, so the container
            // is normally null here.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // The base class is always disposed, whether or not there was a container to release.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallForm));

            this.SuspendLayout();
            //
            // InstallForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(463, 450);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "InstallForm";
            this.ResumeLayout(false);
        }
        #endregion
    }

    /// <summary>
    /// Every value is held as a string, even numbers and flags, and is written back exactly as
    /// read. A property stays null until ReadSetting assigns it, and RestoreSetting treats null as
    /// "not present before" for most keys.
    /// </summary>
    public static class MySettings
    {
        public static string VoicemailBuffer { get; set; }
        public static string VoicemailWatcherEnable { get; set; }
        public static string VoicemailRootPath { get; set; }
        public static string VoicemailFrequencySeconds { get; set; }
        public static string RecordingBuffer { get; set; }
        public static string RecordingWatcherEnable { get; set; }
        public static string RecordingRootPath { get; set; }
        public static string CdrBuffer { get; set; }
        public static string CdrWatcherEnable { get; set; }
        public static string CdrPath { get; set; }
        public static string TcxEventsEnable { get; set; }
        public static string TcxAllEvents { get; set; }
        /// <summary>
        /// RestoreSetting replaces an empty string here with "Information" in memory but does not
        /// write this value to any file.
        /// </summary>
        public static string MinimumLevel { get; set; }
        public static string RestrictionEnable { get; set; }
        public static byte[][] SafeList { get; set; }
        public static string AllowedHosts { get; set; }
        public static string Secret { get; set; }
        public static string WhiteList { get; set; }
        public static string[] IPArray { get; set; }
        public static string RelayServicesPort { get; set; }
        public static string RelayServicesDnsName { get; set; }
        public static string ApplicationName { get; set; }
        public static string WebServerBindings { get; set; }
        public static string HostingUrl { get; set; }
        public static string AutoUpdateHour { get; set; }
        public static string AutoUpdateMinute { get; set; }
        public static string AutoUpdateEnabled { get; set; }
        public static string RelayRootPath { get; set; }
        public static string AppSettingsPath { get; set; }
        public static string UploadPath { get; set; }
        public static string IvrPromptPath { get; set; }
        public static string PbxVersionNumber { get; set; }
        public static string AppPath { get; set; }
        public static string IniFilePath { get; set; }
        public static string IniFilePath2 { get; set; }
        public static string IniFilePath3 { get; set; }
        public static string InstanceBinPath { get; set; }
        public static string ContentRootPath { get; set; }
        public static string CfgServerHost { get; set; }
        public static string CfgServerPort { get; set; }
        public static string CfgServerUser { get; set; }
        public static string CfgServerPassword { get; set; }
        public static string ConnectToPostgreSQL { get; set; }
        public static string DBHost { get; set; }
        public static string DBPort { get; set; }
        public static string DBName { get; set; }
        public static string MasterDBUser { get; set; }
        public static string MasterDBPassword { get; set; }
        public static string Key { get; set; }
        public static string AuthKey { get; set; }
        public static string CustomerName { get; set; }
        public static string ContactName { get; set; }
        public static string Address1 { get; set; }
        public static string Address2 { get; set; }
        public static string Address3 { get; set; }
        public static string City { get; set; }
        public static string State { get; set; }
        public static string ZipCode { get; set; }
        public static string Country { get; set; }
        public static string Phone { get; set; }
        public static string Email { get; set; }
        public static string Reseller { get; set; }
    }
}
