namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 出席状态: how a member attended a team activity.
    /// </summary>
    public enum AttendStatusEnum
    {
        准时出席 = 0,
    }
}
