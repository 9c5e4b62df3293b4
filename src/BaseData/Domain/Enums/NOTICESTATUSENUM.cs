namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 待办状态 (T_FM_NOTIFICATION_TASK.NOTICE_STATUS): 2 is finished late, the mark of a late record.
    /// </summary>
    public enum NOTICESTATUSENUM
    {
        通知完成 = 2,
    }
}
