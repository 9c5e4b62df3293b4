using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 检查层级: a check level, tied to a department level of the enum list "HMLevleEnum".
    /// </summary>
    public class T_BS_CHECK_TYPE_LEVEL : EntityBase
    {
        public Guid? CheckLevel_ENUMS_ID { get; set; }
    }
}
