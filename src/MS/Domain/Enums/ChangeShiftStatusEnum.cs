namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 交接班状态: every status below FINISH is unfinished.
    /// </summary>
    public enum ChangeShiftStatusEnum
    {
        FINISH = 3,
    }
}
