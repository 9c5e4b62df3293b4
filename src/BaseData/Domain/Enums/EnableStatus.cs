namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 启用状态: a user's ENABLE_STATUS; 0 is enabled.
    /// </summary>
    public enum EnableStatus
    {
        Enable = 0,
    }
}
