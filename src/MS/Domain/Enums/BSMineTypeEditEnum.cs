namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查对象 of a summary row (T_BI_SUMMARY.MineType): the T_BS_SAFE_CHECK.CHECKOBJECT numbers.
    /// </summary>
    public enum BSMineTypeEditEnum
    {
    }
}
