using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 安全检查: a safety check, of a check type, level and inspection object (CHECKOBJECT), planned
    /// (STATUSPLAN) then carried out (STATUCHECK; 20 is done).
    /// </summary>
    public class T_BS_SAFE_CHECK : EntityBase
    {
        public int ENABLE_STATUS { get; set; }

        public Guid? CHECK_TYPE_ID { get; set; }

        public Guid? CHECK_TYPE_LEVEL_ID { get; set; }

        public int? CHECKOBJECT { get; set; }

        public SafeCheckState STATECHECK { get; set; }

        public bool ISFINISHINTTIME { get; set; }

        public int STATUSPLAN { get; set; }

        public int STATUCHECK { get; set; }

        public int IS_OVERTIME { get; set; }

        public string SUBMIT_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid SAFE_CHECK_ID { get; set; }

        public Guid? DEPARTMENTID { get; set; }
    }
}
