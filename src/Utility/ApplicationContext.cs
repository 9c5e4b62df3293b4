/*
 * Binds a new AppSettings object from the "AppSettings" section on every access.
 */
using Microsoft.Extensions.Configuration;

namespace NORNEZA.Utility
{
    public static class ApplicationContext
    {
        public static AppSettings AppSettings => ConfigurationManager.Configuration.GetSection("AppSettings").Get<AppSettings>();
    }
}
