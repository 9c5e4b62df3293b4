namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 启用状态: a pre-shift meeting's IS_RUN; a new meeting is 禁用 until its daily jobs are made.
    /// </summary>
    public enum WFDisableStatusEnum
    {
        禁用 = 0,
        启用 = 1,
    }
}
