namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 风险等级: the level of an evaluated risk.
    /// </summary>
    public enum EvaluateLevelEnum
    {
        重大风险 = 1,
        较大风险 = 2,
        一般风险 = 3,
        低风险 = 4,
    }
}
