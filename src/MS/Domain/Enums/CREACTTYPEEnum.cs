namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 创建方式: how a record was made.
    /// </summary>
    public enum CREACTTYPEEnum
    {
        DrillPlan = 1,
    }
}
