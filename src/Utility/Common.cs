namespace NORNEZA.Utility
{
    public static class Common
    {
        /// <summary>The date and time the text holds, or null where it holds none.</summary>
        public static DateTime? ConvertNullDateTime(string value)
        {
            return DateTime.TryParse(value, out DateTime result) ? result : null;
        }
    }
}
