namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 指标对象: what a training-plan indicator account is kept for.
    /// </summary>
    public enum IndicatorTargetType
    {
        TYPE = 0,
    }
}
