namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 作业周期: the cycle of an operation link (T_HM_OPERATION_LINK.CYCLE_TYPE).
    /// </summary>
    public enum CycleEnum
    {
        每日 = 0,
    }
}
