namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 参会人类型: how a person takes part in a meeting.
    /// </summary>
    public enum SCMEETINGPERSONTYPE
    {
        Participants = 0,
        Ordinary = 1,
        PreviewCubJoin = 2,
    }
}
