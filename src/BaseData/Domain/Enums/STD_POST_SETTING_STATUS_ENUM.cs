namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 标准岗位设置状态 of a unit.
    /// </summary>
    public enum STD_POST_SETTING_STATUS_ENUM
    {
        UNCOMPLETED = 0,
    }
}
