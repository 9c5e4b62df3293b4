namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 班前会议状态: every status below FINISH is unfinished.
    /// </summary>
    public enum FOPreMeetingStatusEnum
    {
        FINISH = 5,
        COMPLETE = 5,
        End = 5,
        PASS = 5,

        未提交 = 0,
        Disposed = 5,
        五步均已完成 = 5,
    }
}
