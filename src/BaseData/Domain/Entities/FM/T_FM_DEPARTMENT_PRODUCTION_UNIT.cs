using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 部门生产单元: links a department to a production unit (a T_FM_ENUMS entry).
    /// </summary>
    public class T_FM_DEPARTMENT_PRODUCTION_UNIT : EntityBase
    {
        public Guid? DEPARTMENT_ID { get; set; }

        public Guid? ENUMS_ID { get; set; }

        [ForeignKey(nameof(DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_Department { get; set; }
    }
}
