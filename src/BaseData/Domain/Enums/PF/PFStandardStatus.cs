namespace NORNEZA.BaseData.Domain.Enums.PF
{
    /// <summary>
    /// 单据状态 of a form.
    /// </summary>
    public enum PFStandardStatus
    {
        Archived = 5,
    }
}
