using System;

namespace NORNEZA.Utility
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date as text, such as "2024-05-10".
        /// </summary>
        public static string DateTimeConvertDateString(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd");
        }
    }
}
