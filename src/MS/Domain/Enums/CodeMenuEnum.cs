namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 编码类型: the code type of the serials a form draws (SystemCodeFilter.CodeType).
    /// </summary>
    public enum CodeMenuEnum
    {
        关键作业许可票 = 509,
        每日作业活动记录表 = 602,
    }
}
