namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 计划频率 of a meeting plan.
    /// </summary>
    public enum BSPLANCHECKFREQUENCYEnum
    {
        Day = 10,
        Week = 20,
        Month = 30,
        Quarterly = 40,
        Year = 60,
    }
}
