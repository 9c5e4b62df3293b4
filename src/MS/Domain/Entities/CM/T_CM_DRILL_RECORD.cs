/*
 * Maps one drill record with enum-typed status and creation type; the drill name and plan detail
 * are held only as nullable ids, with no navigation properties.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums.PF;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.CM
{
    /// <summary>
    /// 应急演练记录: the record of a drill.
    /// </summary>
    public class T_CM_DRILL_RECORD : EntityBase
    {
        public string CODE { get; set; }

        public Guid? NAME_ID { get; set; }

        public Guid? PLAN_DETAIL_ID { get; set; }

        public Guid? CREATER_ID { get; set; }

        public PFStandardStatus STATUS { get; set; }

        public CREACTTYPEEnum CREACTTYPE { get; set; }
    }
}
