namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 指标类型: the screen a statistic (IndicatorTarget) is shown on.
    /// </summary>
    public enum FMTargetType
    {
        GP = 0,
    }
}
