namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 执行状态: a notice's status; also the yes value of the auto-made and supplies-used flags.
    /// </summary>
    public enum EntityStatusEnum
    {
        未执行 = 0,
        已执行 = 1,
    }
}
