namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 启用状态 (ENABLE_STATUS): 0 is enabled.
    /// </summary>
    public enum EnableStatus
    {
        Enabled = 0,
    }
}
