namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 班组安全活动状态 (TA_STATUS).
    /// </summary>
    public enum FOTaStatusEnum
    {
        已完成 = 2,
    }
}
