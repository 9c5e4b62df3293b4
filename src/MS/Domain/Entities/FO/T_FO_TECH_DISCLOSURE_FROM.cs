using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 技术交底表: the technical disclosure of a crucial-licence job (JOB_NAME_ID).
    /// </summary>
    public class T_FO_TECH_DISCLOSURE_FROM : EntityBase
    {
        public Guid? JOB_NAME_ID { get; set; }

        public string CODE { get; set; }

        public Guid? OPERATION_STEP_ID { get; set; }

        public string JOB_LOCATION { get; set; }

        public Guid? DISCLOSURE_PERSON_ID { get; set; }

        public int IS_AUTO { get; set; }

        public bool IS_OUTSOURCE { get; set; }

        public Guid? RELATED_ID { get; set; }

        public int FORM_STATUS { get; set; }

        public int IS_OVERTIME { get; set; }
    }
}
