namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 待办状态 (T_FM_NOTIFICATION_TASK.NOTICE_STATUS): 0 unfinished, 1 finished, 2 finished late.
    /// </summary>
    public enum NoticeStatusEnum
    {
        UNFINISHED = 0,
        超期办理完成 = 2,
    }
}
