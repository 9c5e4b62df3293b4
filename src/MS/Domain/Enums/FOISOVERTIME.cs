namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// Whether a finished record was finished late: NO until the safe-task statistics classify it as YES or NOTYET.
    /// </summary>
    public enum FOISOVERTIME
    {
        NO = 0,
        YES = 1,
        NOTYET = 2,
        No = 0,
        Yes = 1,
        OVERTIME = 1,
        NOTOVERTIME = 2,
        否 = 0,
        是 = 1,
    }
}
