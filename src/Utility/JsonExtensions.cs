namespace NORNEZA.Utility
{
    public static class JsonExtensions
    {
        /// <summary>The object as JSON text, as JsonProvider writes it.</summary>
        public static string ToJson(this object value)
        {
            return JsonProvider.Serialize(value);
        }
    }
}
