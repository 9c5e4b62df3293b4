namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 待办类型: the kind of task whose end time is computed.
    /// </summary>
    public enum FMTASKTYPE
    {
        Default = 0,
        INSERT = 1,
        Meeting = 2,
        SCSafeCheckMeetingTaskRun = 3,
    }
}
