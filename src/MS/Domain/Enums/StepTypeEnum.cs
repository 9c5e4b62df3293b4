using System.ComponentModel;

namespace NORNEZA.MS.Domain.Enums
{
    /// <summary>
    /// 作业步骤类型 of a special operation step: the kind of job it needs; the description names it.
    /// </summary>
    public enum StepTypeEnum
    {
        [Description("关键作业")]
        关键作业 = 1,
        [Description("许可作业")]
        许可作业 = 2,
    }
}
