using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 技术交底表: the technical briefing of a job.
    /// </summary>
    public class T_FO_TECH_DISCLOSURE_FROM : EntityBase
    {
        public int FORM_STATUS { get; set; }

        public int IS_OVERTIME { get; set; }

        public string COMMIT_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid TECH_DISCLOSURE_FORM_ID { get; set; }
    }
}
