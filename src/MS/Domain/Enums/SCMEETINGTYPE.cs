using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 会议类型 of a meeting and its plan; types from 40 on write their minutes on form SC030, the
    /// others on SC034.
    /// </summary>
    public enum SCMEETINGTYPE
    {
        [Description("安全检查会")]
        SafeCheck = 10,
        [Description("消防检查会")]
        FireCheck = 20,
        [Description("综合会议")]
        综合会议 = 30,
        [Description("安全会议")]
        安全会议 = 40,
        [Description("安全会")]
        安全会 = 41,
        [Description("值班会")]
        值班会 = 42,
        [Description("送变电工地会")]
        送变电工地会 = 43,
        [Description("会议地点")]
        会议地点 = 44,
        [Description("其他会议")]
        其他会议 = 45,
    }
}
