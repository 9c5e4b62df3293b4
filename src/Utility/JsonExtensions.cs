using System.Text.Json;

namespace NORNEZA.Utility
{
    public static class JsonExtensions
    {
        /// <summary>The object as JSON text.</summary>
        public static string ToJson(this object value)
        {
            return JsonSerializer.Serialize(value);
        }
    }
}
