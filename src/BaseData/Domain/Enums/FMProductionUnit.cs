namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 生产单元: the production unit of a mine; the values are T_FM_DEPARTMENT.MineType numbers.
    /// </summary>
    public enum FMProductionUnit
    {
        矿山 = 20,
        选矿 = 30,
    }
}
