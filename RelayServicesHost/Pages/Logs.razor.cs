/*
 * Shows the application's text log files in a grid and lets the user change the logging minimum
 * level. On initialization the page sets the logs folder beside the entry assembly. Choosing a
 * file stores its path, and LoadLogFile parses it on a worker thread through GetLogEntries, which
 * refuses paths outside that folder. The resulting LogModel list feeds the grid, and cell
 * decoration colours the level column by its three-letter code. Changing the minimum level updates
 * the in-memory settings and rewrites the Serilog section of appsettings.json.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RelayServicesHost.Data;
using RelayServicesHost.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace RelayServicesHost.Pages
{
    public partial class Logs : ComponentBase
    {
        #region Injects

        /// <summary>
        /// Taken from the injected options at initialization. A level change is written into this
        /// same object, so later reads through this field see the new Default.
        /// </summary>
        private MySettings _mySettings;
        [Inject] private IOptions<MySettings> mySettings { get; set; }
        [Inject] ILogger<Logs> _log { get; set; }
        [Inject] IHelpers _helpers { get; set; }

        #endregion Injects

        /// <summary>
        /// Rows bound to the grid. They are set to null while a file loads so the previous file's
        /// rows are not shown.
        /// </summary>
        private List<LogModel> DataStaticSource;
        public DataTable dataTable;

        /// <summary>
        /// Held by this instance of the page, so each user reads the file that user chose.
        /// </summary>
        private string SelectedLogFile { get; set; }
        private bool IsLoading { get; set; }
        private string minimumLevel { get; set; }
        private string visible { get; set; }
        private string size { get; set; }
        private bool LoadButtonDiabled { get; set; } = true;
        private string eventColor = string.Empty;
        private string status = string.Empty;
        private string logsRootPath = string.Empty;
        private string MinimumLogLevel = string.Empty;
        /// <summary>
        /// Level names offered for selection. SelectedLogMinimumLevelChanged writes the chosen one
        /// into the settings and the config file.
        /// </summary>
        public IEnumerable<string> MinimumLevel = new List<string>() {
                "Verbose", "Debug", "Information", "Warning", "Error", "Fatal"
        };

        protected override async Task OnInitializedAsync()
        {
            try
            {
                _mySettings = mySettings.Value;
                MinimumLogLevel = _mySettings.Default;

                // The logs folder sits next to the entry assembly. Backslashes become forward
                // slashes so the stored path uses one separator style, and IsInLogsFolder resolves
                // it again with Path.GetFullPath before comparing.
                logsRootPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/logs/";
                logsRootPath = logsRootPath.Replace("\\", "/");
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Handles the file picker change. The placeholder entry is recorded as the selection but
        /// loads nothing.
        /// </summary>
        private async Task SetSelectedLogFile(ChangeEventArgs e)
        {
            try
            {
                SelectedLogFile = e.Value.ToString();
                if (SelectedLogFile != "Select a log file")
                    await LoadLogFile();
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Reads the chosen file line by line and turns each line into a LogModel.
        /// FileShare.ReadWrite lets the file be opened while the logger may still be writing to it.
        /// Any failure outside per-line parsing, including a path outside the logs folder, is
        /// logged, and the method returns whatever entries were collected, possibly none.
        /// </summary>
        private List<LogModel> GetLogEntries()
        {
            List<LogModel> LogEntries = new List<LogModel>();

            try
            {
                if (!IsInLogsFolder(SelectedLogFile))
                    throw new ArgumentException("The selected log file is not in the logs folder.");

                using (FileStream fs = new FileStream(SelectedLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, FileOptions.SequentialScan))
                using (StreamReader sr = new StreamReader(fs))
                {
                    string line;
                    int parenIndex = 0;

                    while ((line = sr.ReadLine()) != null)
                    {
                        LogModel logModel = new LogModel();

                        // A line shorter than 38 characters, an unparsable timestamp, or a "("
                        // with no ")" after it throws inside this block. In the last case IndexOf
                        // returns -1, which makes the Substring length negative.
                        try
                        {
                            // Fixed column layout: the timestamp is in characters 0-29, the
                            // three-letter level in 32-34, and an optional "(method)" starts at
                            // 37. The closing parenthesis is searched for from 38 onward.
                            parenIndex = line.IndexOf(")", 38);
                            logModel.Offset = DateTimeOffset.Parse(line.Substring(0, 30));
                            logModel.EventType = line.Substring(32, 3);

                            if (line.Substring(37, 1) == "(")
                            {
                                // If ")" is at index 50, Method takes 12 characters starting at
                                // 38, and Message starts at 52, past ")" and one separator
                                // character.
                                logModel.Method = line.Substring(38, (parenIndex) - 38);
                                logModel.Message = line.Substring(parenIndex + 2);
                            }
                            else
                            {
                                logModel.Method = string.Empty;
                                logModel.Message = line.Substring(37);
                            }

                            LogEntries.Add(logModel);
                        }
                        catch (Exception)
                        {
                            // A failure on the first line marks the whole file as not in this
                            // format, so one synthetic ERR entry is returned and reading stops.
                            // After at least one good line, lines that do not fit the layout, such
                            // as wrapped message text, are skipped.
                            if (LogEntries.Count() == 0)
                            {
                                logModel.Offset = DateTimeOffset.Now;
                                logModel.EventType = "ERR";
                                logModel.Method = "GetLogEntries";
                                logModel.Message = $"Invalid log file format";
                                LogEntries.Add(logModel);
                                break;
                            }
                            else continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return LogEntries;
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks that the file path starts with the root,
        /// ignoring case. The trailing separator keeps a sibling such as .../logs2/file.txt from
        /// matching the root .../logs.
        /// </summary>
        private bool IsInLogsFolder(string path)
        {
            string root = Path.GetFullPath(logsRootPath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Clears the grid and sets IsLoading, then calls StateHasChanged so that state renders
        /// before parsing starts. The parse runs through Task.Run so the component's thread is not
        /// held while a large file is read.
        /// </summary>
        private async Task LoadLogFile()
        {
            try
            {
                DataStaticSource = null;

                IsLoading = true;
                StateHasChanged();

                DataStaticSource = await Task.Run(() => GetLogEntries());

                IsLoading = false;
                // Enables the load button once a file has been loaded. Nothing here disables it
                // again.
                LoadButtonDiabled = false;
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        private static List<string> GetLogFiles(string logsRootPath)
        {
            List<string> LogFiles = new List<string>();

            try
            {
                // Returns the .txt files in the reverse of the order Directory.GetFiles gives
                // them. Any error, such as a missing folder, yields an empty list.
                LogFiles = Directory.GetFiles(logsRootPath, "*.txt").Reverse().ToList();
            }
            catch (Exception) { }

            return LogFiles;
        }

        private void OnHtmlDataCellDecoration(DataGridHtmlDataCellDecorationEventArgs<LogModel> eventArgs)
        {
            try
            {
                if (eventArgs.Field == "EventType")
                {
                    string color = GetEventColor(eventArgs.DataItem.EventType);
                    // Appends to the existing style so styling already set on the cell is kept.
                    // Only the EventType column is coloured.
                    eventArgs.Style = $"{eventArgs.Style} background-color: {color}; color: white;";
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }
        }

        private string GetEventColor(string eventType)
        {
            string color = String.Empty;

            try
            {
                // Codes not listed here get a black background.
                switch (eventType)
                {
                    case "INF":
                        color = "Cornflowerblue";
                        break;
                    case "DBG":
                        color = "Gray";
                        break;
                    case "WRN":
                        color = "GoldenRod";
                        break;
                    case "ERR":
                        color = "Red";
                        break;
                    default:
                        color = "Black";
                        break;
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
            }

            return color;
        }

        private void SelectedLogMinimumLevelChanged(string minimumLevel)
        {
            try
            {
                // The in-memory values change only when the level is new, but the config file
                // below is rewritten on every call where it exists.
                if (MinimumLogLevel != minimumLevel)
                {
                    MinimumLogLevel = minimumLevel;
                    _mySettings.Default = minimumLevel;
                }

                //Write the new level
                var exeFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                var configFile = Path.Combine(exeFolder, "appsettings.json");

                // Without appsettings.json the change lives only in memory. If the Serilog or
                // MinimumLevel object is missing from the file, the dynamic access throws and the
                // error is logged without writing.
                if (File.Exists(configFile)) 
                {
                    // read JSON directly from a file
                    var json = File.ReadAllText(configFile);
                    dynamic jsonObj = JsonConvert.DeserializeObject(json);

                    jsonObj["Serilog"]["MinimumLevel"]["Default"] = minimumLevel.ToString();

                    string output = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
                    // Replaces the whole file with indented JSON, so the file's previous
                    // formatting is not kept.
                    File.WriteAllText(configFile, output);

                    StateHasChanged();
                }
            }
            catch(Exception ex)
            {
                _log.LogError("SelectedLogMinimumLevelChanged: " + ex.Message);
            }
        }
    }
}
