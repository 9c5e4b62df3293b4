using System;
using System.ComponentModel;
using System.Reflection;

namespace NORNEZA.Utility
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The [Description] text of the enum value, or its name where it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
