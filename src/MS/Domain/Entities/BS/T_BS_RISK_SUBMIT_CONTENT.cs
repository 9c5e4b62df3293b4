/*
 * Maps a reported hazard with two foreign keys resolved through data-annotation navigations:
 * DEPARTMENT_ID to T_FM_DEPARTMENT and SAFE_CHECK_ID to T_BS_SAFE_CHECK.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Entities.FM;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 隐患上报内容: a reported hazard, of a department; RiskContentState tells whether it is rectified.
    /// </summary>
    public class T_BS_RISK_SUBMIT_CONTENT : EntityBase
    {
        public Guid? DEPARTMENT_ID { get; set; }

        public string CHECKCONTENT { get; set; }

        /// <summary>
        /// A nullable int rather than an enum, so this class enforces no value range.
        /// </summary>
        public int? RiskContentState { get; set; }

        public Guid? SAFE_CHECK_DETAIL_ID { get; set; }

        /// <summary>Whether the hazard was rectified late.</summary>
        public bool OVERDUE_FLAG { get; set; }

        public bool? ISBACK { get; set; }

        public DateTime? CHECKDATE { get; set; }

        public DateTime? LastDateUser { get; set; }

        /// <summary>
        /// The ForeignKey attribute names DEPARTMENT_ID, so this navigation and that id describe
        /// one link, and a null DEPARTMENT_ID leaves Nav_Department with no related department.
        /// </summary>
        [ForeignKey(nameof(DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_Department { get; set; }

        public bool? ISFINISHINTTIME { get; set; }

        public DateTime? OKDATE { get; set; }

        public Guid? SAFE_CHECK_ID { get; set; }

        [ForeignKey(nameof(SAFE_CHECK_ID))]
        public T_BS_SAFE_CHECK Nav_SafeCheck { get; set; }
    }
}
