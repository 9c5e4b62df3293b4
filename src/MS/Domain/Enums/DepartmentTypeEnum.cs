namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 部门类型 (T_FM_DEPARTMENT.DEPARTMENT_TYPE) in the work-ticket completion table.
    /// </summary>
    public enum DepartmentTypeEnum
    {
        厂部 = 0,
        车间 = 1,
        班组 = 2,
    }
}
