namespace NORNEZA.BaseData.Domain.Enums.PF
{
    /// <summary>
    /// 单据状态: the state of a form row.
    /// </summary>
    public enum PFStandardStatus
    {
        UnderReview = 10,
        APPROVED = 20,
        Archived = 30,
        未编辑 = 0,
        SaveDraft = 1,
        Modify = 2,
    }
}
