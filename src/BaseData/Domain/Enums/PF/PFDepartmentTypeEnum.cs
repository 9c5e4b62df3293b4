/*
 * Department levels where 3 is Company, whereas FMDepartmentType gives 3 to 岗位 and Care.
 */
namespace NORNEZA.BaseData.Domain.Enums.PF
{
    /// <summary>
    /// 部门层级 (T_FM_DEPARTMENT.DEPARTMENT_TYPE).
    /// </summary>
    public enum PFDepartmentTypeEnum
    {
        Department = 0,
        Zone = 1,
        Class = 2,
        Company = 3,
    }
}
