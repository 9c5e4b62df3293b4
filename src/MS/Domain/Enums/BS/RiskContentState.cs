namespace NORNEZA.MS.Domain.Enums.BS
{
    /// <summary>
    /// 隐患状态: 有效 and 失效 are the rectified states.
    /// </summary>
    public enum RiskContentState
    {
        有效 = 60,
        失效 = 80,
    }
}
