namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 评价周期: the cycle of a risk evaluation schedule and of its plan details.
    /// </summary>
    public enum HMCycleEnum
    {
        每周 = 0,
        每月 = 1,
        每季 = 2,
        每年 = 3,
        只执行一次 = 4,
    }
}
