namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 操作状态 of a meeting whose invitations are through: its values are T_SC_MT_MEETING.STATUS
    /// values, beyond those of PFStandardStatus.
    /// </summary>
    public enum OperatingOptions
    {
        Approval = 10,
        MensAlreadyInformed = 11,
    }
}
