namespace NORNEZA.BaseData.Domain.Enums.PF
{
    /// <summary>
    /// 系统日志类型.
    /// </summary>
    public enum PFSysLogTypeEnum
    {
        TaskRun = 0,
    }
}
