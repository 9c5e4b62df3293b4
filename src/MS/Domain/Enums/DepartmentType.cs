namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 部门类型 (T_FM_DEPARTMENT.DEPARTMENT_TYPE).
    /// </summary>
    public enum DepartmentType
    {
        DIRECTORATE = 3,
    }
}
