namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 指标查询类型: the kind of training-plan figures read.
    /// </summary>
    public enum QxptTargetQueryType
    {
        Plan_Peopel = 0,
    }
}
