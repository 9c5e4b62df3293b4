using Microsoft.Extensions.Configuration;

namespace NORNEZA.Utility
{
    /// <summary>
    /// The program's settings (src/appsettings.json and what overrides it), set at start.
    /// </summary>
    public static class ConfigurationManager
    {
        public static IConfiguration Configuration { get; set; }

        /// <summary>The connection strings by name.</summary>
        public static IConfigurationSection ConnectionStrings => Configuration.GetSection("ConnectionStrings");
    }
}
