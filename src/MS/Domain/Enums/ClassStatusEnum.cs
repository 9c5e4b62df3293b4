namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 当班工作记录状态: every status below FINISH is unfinished.
    /// </summary>
    public enum ClassStatusEnum
    {
        FINISH = 4,
    }
}
