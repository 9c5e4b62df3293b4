namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 班前会议状态: a meeting marked absent makes no daily jobs (compared with PRE_MEETING_STATUS).
    /// </summary>
    public enum PreMeetingEnum
    {
        缺席 = 6,
    }
}
