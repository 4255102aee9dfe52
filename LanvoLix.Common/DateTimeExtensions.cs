/*
 * Parses date-time text with the invariant culture, independent of the machine's regional
 * settings.
 */
using System;
using System.Globalization;

namespace LanvoLix.Common.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime FromCultureNeutralDateTimeString(string value) =>
            DateTime.Parse(value, CultureInfo.InvariantCulture);
    }
}
