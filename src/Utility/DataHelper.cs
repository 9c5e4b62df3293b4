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
    }
}
