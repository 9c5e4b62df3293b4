namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 统计类型: the statistic a T_BI_HOME_BSRISKREASON row belongs to.
    /// </summary>
    public enum BSCaculateType
    {
        /// <summary>Hazard reasons per department and year.</summary>
        Org = 0,
        /// <summary>Safe checks per unit, check type and month.</summary>
        FMBasic = 1,
        /// <summary>Hazards rectified on time, late and not, and the rectification rate, per department and month.</summary>
        Month1 = 2,
    }
}
