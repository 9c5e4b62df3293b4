namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 发布状态: whether a crucial licence job is published (IS_PUBLISH).
    /// </summary>
    public enum PublishEnum
    {
        未发布 = 0,
    }
}
