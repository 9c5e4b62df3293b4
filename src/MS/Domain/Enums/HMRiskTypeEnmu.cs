namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 风险类型: whether a risk evaluation plan detail covers risks or hazard factors.
    /// </summary>
    public enum HMRiskTypeEnmu
    {
        风险 = 0,
        危害因素 = 1,
    }
}
