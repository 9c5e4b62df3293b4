namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 提交状态 of a safety check, stored as text (see ConvertToString).
    /// </summary>
    public enum SubmitStateEnum
    {
        Submitted = 1,
    }
}
