namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 发布状态 of a crucial or licensed job (IS_PUBLISH): 5 is published (finished).
    /// </summary>
    public enum PublishEnum
    {
        已发布 = 5,
    }
}
