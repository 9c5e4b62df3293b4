using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 技术交底人员: a person of a technical disclosure.
    /// </summary>
    public class T_FO_TECH_DISCLOSURE_PERSON : EntityBase
    {
        public Guid? USER_ID { get; set; }
    }
}
