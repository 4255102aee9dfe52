namespace LanvoLix.Common.Utils
{
    public static class SharedUtils
    {
        /// <summary>
        /// Returns 0 for null, empty or non-numeric text instead of throwing.
        /// </summary>
        public static int ParseInt32(this string value)
        {
            int.TryParse(value, out int result);
            return result;
        }

        /// <summary>True for "true" in any case or "1"; false for anything else, null included.</summary>
        public static bool ParseBoolean(string value) =>
            value != null && (value.Trim() == "1" || value.Trim().Equals("true", System.StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The phone system's PIN encoding is not part of this code base, so nothing is decoded:
        /// the result is empty and callers keep the value as stored.
        /// </summary>
        public static string DeObfuscate(string value) => string.Empty;
    }
}
