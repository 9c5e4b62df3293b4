namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 班组定员设置状态 of a unit.
    /// </summary>
    public enum TEAM_SETTING_STATUS_ENUM
    {
        UNCOMPLETED = 0,
    }
}
