/*
 * Not dealt is 0, dealt is 1.
 */
namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 待办状态 (T_FM_NOTIFICATION_TASK.NOTICE_STATUS).
    /// </summary>
    public enum FMNoticeStatusEnum
    {
        NoticeNotDeal = 0,
        NoticeAlreadyDeal = 1,
    }
}
