namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 岗位交接班状态 (SHIFT_STATUS): the finished states of a current-class and of a change-shift record.
    /// </summary>
    public enum FOShiftStatusEnum
    {
        已交接班 = 3,
        确认完成 = 4,
        STATUS2_PASSED = 3,
    }
}
