using Microsoft.Extensions.Configuration;
using System.Collections.Generic;

namespace NORNEZA.Utility
{
    public static class DataHelper
    {
        /// <summary>
        /// The entries of the enum list of this name in the settings; none where it is missing.
        /// </summary>
        public static List<EnumsResult> GetEnum(string name)
        {
            return ConfigurationManager.Configuration.GetSection(name).Get<List<EnumsResult>>() ?? new List<EnumsResult>();
        }

        /// <summary>
        /// The number of a numeric text or of an enum value.
        /// </summary>
        public static int GetInt(object value)
        {
            return Convert.ToInt32(value);
        }
    }
}
