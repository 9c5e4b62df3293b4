namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 是否可用: an operation link whose split flag (IS_RUN) is 0 is not converted yet.
    /// </summary>
    public enum DisableStatusEnum
    {
        不可用 = 1,
    }
}
