namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 检查状态: the state of a safety check.
    /// </summary>
    public enum SafeCheckState
    {
        Finished = 20,
    }
}
