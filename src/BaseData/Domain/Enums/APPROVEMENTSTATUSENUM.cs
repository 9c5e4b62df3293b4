namespace NORNEZA.BaseData.Domain.Enums
{
    /// <summary>
    /// 审批状态 of a form (FORM_STATUS); 2 is still waiting.
    /// </summary>
    public enum APPROVEMENTSTATUSENUM
    {
        审批完成 = 5,
    }
}
