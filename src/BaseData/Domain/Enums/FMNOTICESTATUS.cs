namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 待办状态 (T_FM_NOTIFICATION_TASK.NOTICE_STATUS): 0 unfinished.
    /// </summary>
    public enum FMNOTICESTATUS
    {
        NO = 0,
        YC = 3,
    }
}
