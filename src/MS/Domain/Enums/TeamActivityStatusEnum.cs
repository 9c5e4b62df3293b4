namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 班组安全活动状态: every status below FINISH is unfinished.
    /// </summary>
    public enum TeamActivityStatusEnum
    {
        FINISH = 2,

        等待中 = 0,
        已完成 = 2,
        End = 2,
    }
}
