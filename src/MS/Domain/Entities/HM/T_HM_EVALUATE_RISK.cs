using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 风险评价: an evaluated risk of a production unit (MineType), with its level and liable department.
    /// </summary>
    public class T_HM_EVALUATE_RISK : EntityBase
    {
        public int? MineType { get; set; }

        public EvaluateLevelEnum? EVALUATE_LEVEL { get; set; }

        public Guid? DEPARTMENT_LIABLE_ID { get; set; }

        [ForeignKey(nameof(DEPARTMENT_LIABLE_ID))]
        public T_FM_DEPARTMENT Nav_DepartmentLiable { get; set; }

        public Guid? TYPE_ID { get; set; }

        [ForeignKey(nameof(TYPE_ID))]
        public T_HM_RISK_TYPE Nav_Type { get; set; }
    }
}
