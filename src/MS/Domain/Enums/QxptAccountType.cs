namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 账户类型: the type of a training-plan indicator account; a statistic reads the indicators of one type.
    /// </summary>
    public enum QxptAccountType
    {
    }
}
