namespace NORNEZA.Utility
{
    public static class ConvertExtensions
    {
        /// <summary>
        /// The enum's number as text, the form in which state columns store it.
        /// </summary>
        public static string ConvertToString(this Enum value)
        {
            return Convert.ToInt32(value).ToString();
        }
    }
}
