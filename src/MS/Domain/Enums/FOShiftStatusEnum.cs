namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 交接班状态 (T_FO_CHANGE_SHIFT_RECORD.SHIFT_STATUS), as ChangeShiftStatusEnum.
    /// </summary>
    public enum FOShiftStatusEnum
    {
        STATUS2_PASSED = 3,
    }
}
