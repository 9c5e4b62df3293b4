using NORNEZA.MS.Domain.Enums;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 技术交底人员: a person of a technical disclosure.
    /// </summary>
    public class T_FO_TECH_DISCLOSURE_PERSON : EntityBase
    {
        public Guid? TECH_DISCLOSURE_FROM_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public Guid? CREATER_ID { get; set; }

        public FOUserShiftStatusEnum DEAL_STATUS { get; set; }
    }
}
