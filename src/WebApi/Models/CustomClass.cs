using static NORNEZA.BaseData.Domain.Enums.Common;

namespace NORNEZA.WebApi.Models
{
    public static class CustomClass
    {
        public static class StaticClass
        {
            /// <summary>The name of each RUN_TYPE, by its number as text.</summary>
            public static readonly Dictionary<string, string> EnumDicRUN_TYPE =
                Enum.GetValues<RUN_TYPE>().ToDictionary(e => ((int)e).ToString(), e => e.ToString());
        }
    }
}
