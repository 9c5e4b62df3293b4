namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 关键/许可作业状态 (T_FO_CRUCIAL_LICENSE_JOB.IS_PUBLISH).
    /// </summary>
    public enum JobStatusEnum
    {
        未开工 = 5,
    }
}
