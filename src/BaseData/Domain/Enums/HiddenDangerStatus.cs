namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 隐患状态: the state of a hidden danger.
    /// </summary>
    public enum HiddenDangerStatus
    {
        canceled = 9,
    }
}
