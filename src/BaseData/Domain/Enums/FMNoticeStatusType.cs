namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 待办状态 (T_FM_NOTIFICATION_TASK.NOTICE_STATUS) of a notice: published (open) or completed.
    /// </summary>
    public enum FMNoticeStatusType
    {
        STATUS_PUBLISHED = 0,
        STATUS_COMPLETED = 1,
    }
}
