using System;

namespace EvreTix.Common
{
    /// <summary>
    /// Turns received text and database values into numbers, flags and dates.
    /// </summary>
    public static class DataConverter
    {
        /// <summary>
        /// The value as an int; 0 for null, DBNull or text that is no number.
        /// </summary>
        public static int CLng(object value)
        {
            int result;
            return value == null || !int.TryParse(value.ToString(), out result) ? 0 : result;
        }

        /// <summary>
        /// True for "true" in any case and for "1", else false.
        /// </summary>
        public static bool CBool(string value)
        {
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        /// <summary>
        /// The value as a date; DateTime.Now when it is no date.
        /// </summary>
        public static DateTime CDate(object value)
        {
            DateTime result;
            return value != null && DateTime.TryParse(value.ToString(), out result) ? result : DateTime.Now;
        }
    }
}
