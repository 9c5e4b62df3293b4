namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 班组安全活动状态 (T_FO_TEAM_ACTIVITY.TA_STATUS), as TeamActivityStatusEnum.
    /// </summary>
    public enum TAStatusEnum
    {
        STATUS2_PASSED = 2,
    }
}
