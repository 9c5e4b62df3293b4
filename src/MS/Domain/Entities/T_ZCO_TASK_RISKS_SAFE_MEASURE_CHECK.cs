using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities
{
    /// <summary>
    /// 运行过程安全风险分级管控措施落实检查
    /// </summary>
    public class T_ZCO_TASK_RISKS_SAFE_MEASURE_CHECK : EntityBase
    {
    }
}
