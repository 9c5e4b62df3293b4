namespace NORNEZA.Infrastructure.Enums
{
    /// <summary>
    /// 操作类型: the action a business log entry records (see LogActionDic).
    /// </summary>
    public enum OperateType
    {
        FinishMeeting = 1,
        WaitingMeetingM = 2,
    }
}
