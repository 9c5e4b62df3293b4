namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 参会反馈: an invitee's answer to a meeting.
    /// </summary>
    public enum JoinTaskResult
    {
        Yes = 1,
        No = 2,
        Askforleave = 3,
    }
}
