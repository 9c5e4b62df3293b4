using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 隐患: a hidden danger found in a department.
    /// </summary>
    public class T_FM_HIDDEN_DANGER : EntityBase
    {
        public Guid DEPARTMENT_ID { get; set; }

        public HiddenDangerStatus STATUS { get; set; }
    }
}
