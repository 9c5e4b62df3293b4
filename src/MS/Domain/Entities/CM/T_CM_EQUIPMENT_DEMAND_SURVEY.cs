/*
 * Maps a yearly survey header whose detail lines are reached through Nav_ListDetail.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Enums.PF;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.CM
{
    /// <summary>
    /// 应急装备需求调查: a team's yearly survey of the emergency equipment it needs.
    /// </summary>
    public class T_CM_EQUIPMENT_DEMAND_SURVEY : EntityBase
    {
        public DateTime? START_TIME { get; set; }

        public DateTime? END_TIME { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public int YEAR { get; set; }

        public PFStandardStatus STATUS { get; set; }

        /// <summary>
        /// The attribute on the collection names SURVEY_ID on T_CM_EQUIPMENT_DEMAND_SURVEY_DETAIL,
        /// so each detail's SURVEY_ID points back to this survey, and renaming that property also
        /// updates this mapping through nameof.
        /// </summary>
        [ForeignKey(nameof(T_CM_EQUIPMENT_DEMAND_SURVEY_DETAIL.SURVEY_ID))]

        public ICollection<T_CM_EQUIPMENT_DEMAND_SURVEY_DETAIL> Nav_ListDetail { get; set; }
    }
}
