namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 年度计划状态 (T_SE_YEAR_TRAIN_PLAN.STATUS).
    /// </summary>
    public enum YearPlanStatusEnum
    {
        进行中 = 1,
    }
}
