namespace NORNEZA.BaseData.Domain.Enums.PF
{
    /// <summary>
    /// 单据状态 of a form row.
    /// </summary>
    public enum PFStandardStatus
    {
        未编辑 = 0,
        SaveDraft = 1,
        Modify = 2,
        Archived = 5,
    }
}
