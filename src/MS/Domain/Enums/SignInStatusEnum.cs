namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 签字状态: whether a member has signed a team activity.
    /// </summary>
    public enum SignInStatusEnum
    {
        未签字 = 0,
    }
}
