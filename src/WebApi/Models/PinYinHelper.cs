using System.Text;

namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// The first letters of the pinyin of Chinese text, found from the GB2312 code of each
    /// character (the level-one characters are in pinyin order).
    /// </summary>
    public static class PinYinHelper
    {
        /// <summary>Where the characters of each initial A…Z begin in GB2312; I, U and V begin none.</summary>
        private static readonly int[] Starts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52698, 52698, 52980, 53689, 54481, 55290 };

        private static readonly Encoding Gb2312 = GetGb2312();

        /// <summary>The initials of the text; characters other than level-one Chinese ones stay as they are.</summary>
        public static string GetFirstSpell(string text)
        {
            return string.Concat((text ?? "").Select(FirstSpell));
        }

        private static char FirstSpell(char c)
        {
            var bytes = Gb2312.GetBytes(c.ToString());
            if (bytes.Length < 2)
                return c;
            int code = bytes[0] * 256 + bytes[1];
            for (int i = 0; i < 26; i++)
                if (code >= Starts[i] && code < Starts[i + 1])
                    return (char)('A' + i);
            return c;
        }

        private static Encoding GetGb2312()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(936);
        }
    }
}
