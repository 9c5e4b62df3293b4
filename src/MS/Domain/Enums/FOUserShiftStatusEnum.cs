namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 人员处理状态: how a person of a technical disclosure is handled.
    /// </summary>
    public enum FOUserShiftStatusEnum
    {
        DownMiningPost = 1,
    }
}
