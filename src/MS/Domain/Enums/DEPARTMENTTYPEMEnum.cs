namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// The level of a team's department (T_FM_DEPARTMENT.DEPARTMENT_TYPE) in the monthly completion charts.
    /// </summary>
    public enum DEPARTMENTTYPEMEnum
    {
        Group = 0,
        ShiftTeam = 1,
        Workshop = 2,
    }
}
