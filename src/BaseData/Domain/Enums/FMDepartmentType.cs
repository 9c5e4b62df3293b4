namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 部门类型: the level of a department (T_FM_DEPARTMENT.DEPARTMENT_TYPE).
    /// </summary>
    public enum FMDepartmentType
    {
        矿山 = 0,
        岗位 = 3,
        Department = 0,
        workshop = 1,
        Team = 2,
        subFactory = 4,
        dept = 5,
        relevance = 6,
        Company = 7,
        Building = 8,
        部门 = 0,
        车间 = 1,
        班组 = 2,
        DEPT = 0,
        FACTORY = 1,
        GROUP_CLASS = 2,
    }
}
