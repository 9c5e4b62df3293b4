/*
 * Serializes with one shared options object whose relaxed escaping writes non-ASCII text, such as
 * Chinese, unescaped.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

namespace NORNEZA.Utility
{
    public static class JsonProvider
    {
        private static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value, Options);
        }
    }
}
