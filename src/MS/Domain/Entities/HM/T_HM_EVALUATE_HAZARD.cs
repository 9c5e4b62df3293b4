/*
 * Holds one evaluated hazard: its status, plus nullable ids of the liable department, area and
 * identifying object.
 */
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 危害辨识: an evaluated hazard, with its measures as text.
    /// </summary>
    public class T_HM_EVALUATE_HAZARD : EntityBase
    {
        public int STATUS { get; set; }

        public Guid? DEPARTMENT_LIABLE_ID { get; set; }

        public Guid? AREA_ID { get; set; }

        public Guid? IDENTIFYING_ID { get; set; }

        /// <summary>
        /// Each of the five measure categories is kept here as plain text, separately from the link
        /// entities that reference dictionary measures by id.
        /// </summary>
        public string IndividualMeasuresStr { get; set; }

        public string EngineeringMeasuresStr { get; set; }

        public string ManagementMeasuresStr { get; set; }

        public string EducationTrainingMeasuresStr { get; set; }

        public string EmergencyDisposalMeasuresStr { get; set; }
    }
}
