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
    }
}
