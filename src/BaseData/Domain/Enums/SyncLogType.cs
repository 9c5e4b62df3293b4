namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 同步日志类型: what kind of run a sync-log detail records.
    /// </summary>
    public enum SyncLogType
    {
        SQLLog = 0,
        Manually = 1,
        ScheduleTask = 2,
        Meeting = 3,
        AddTask = 4,
        计划会议处理 = 5,
    }
}
