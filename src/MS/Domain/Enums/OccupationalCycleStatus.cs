namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 作业周期: the cycle of an operation link, as the daily task reads it (same values as CycleEnum).
    /// </summary>
    public enum OccupationalCycleStatus
    {
        每日 = 0,
    }
}
