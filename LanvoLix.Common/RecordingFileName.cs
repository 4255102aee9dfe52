using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LanvoLix.Common
{
    /// <summary>The parties that a phone system recording's file name names.</summary>
    public class RecordingFileProperties
    {
        public string CallerExt { get; set; } = string.Empty;
        public string DialedNumber { get; set; } = string.Empty;
    }

    /// <summary>
    /// Reads recording file names of the form "[Name]_&lt;caller&gt;-&lt;dialed&gt;_&lt;yyyyMMddHHmmss&gt;(&lt;callId&gt;).wav";
    /// a name of another form gives empty values.
    /// </summary>
    public static class RecordingFileNameExtensions
    {
        private static readonly Regex Pattern = new Regex(@"(?:^|_)(?<caller>[^_-]*)-(?<dialed>[^_]*)_(?<time>\d{14})\(\d+\)");

        public static RecordingFileProperties Parse3CXRecordingFilePropertiesFromFileNameString(this string fileName)
        {
            var match = Pattern.Match(fileName ?? string.Empty);
            return match.Success
                ? new RecordingFileProperties { CallerExt = match.Groups["caller"].Value, DialedNumber = match.Groups["dialed"].Value }
                : new RecordingFileProperties();
        }

        public static DateTime? Parse3CXCreationTimeFromFileNameString(this string fileName)
        {
            var match = Pattern.Match(fileName ?? string.Empty);
            return match.Success ? DateTime.ParseExact(match.Groups["time"].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture) : (DateTime?)null;
        }
    }
}
