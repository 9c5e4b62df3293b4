namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 用户状态 (T_FM_USER.ENABLE_STATUS): 0 is enabled.
    /// </summary>
    public enum UserStatus
    {
        Yes = 0,
        No = 1,
    }
}
