namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 当班工作记录状态 (T_FO_CURRENT_CLASS_RECORD.SHIFT_STATUS), as ClassStatusEnum.
    /// </summary>
    public enum FOCurrentClassRecordStsatusEnum
    {
        STATUS1_PASSED = 4,
    }
}
