namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 人员性质 of a meeting invitee.
    /// </summary>
    public enum PersonNature
    {
        Normal = 0,
        HaveLeave = 1,
        Complimentary = 2,
    }
}
