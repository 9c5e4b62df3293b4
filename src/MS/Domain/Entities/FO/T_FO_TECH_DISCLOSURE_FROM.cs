/*
 * Maps a technical disclosure as flat properties with no navigations: the job name, operation
 * step, disclosure person and related record are all nullable ids.
 */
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

        public Guid? JOB_NAME_ID { get; set; }

        public string CODE { get; set; }

        public Guid? OPERATION_STEP_ID { get; set; }

        public string JOB_LOCATION { get; set; }

        public Guid? DISCLOSURE_PERSON_ID { get; set; }

        public int IS_AUTO { get; set; }

        /// <summary>
        /// IS_OUTSOURCE is a bool while IS_AUTO is an int, so the two flags are stored and compared
        /// differently.
        /// </summary>
        public bool IS_OUTSOURCE { get; set; }

        public Guid? RELATED_ID { get; set; }
    }
}
