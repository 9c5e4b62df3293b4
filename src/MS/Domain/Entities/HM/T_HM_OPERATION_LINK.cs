/*
 * Describes one link of an operation step: its production unit, run state, cycle, permit type,
 * audit level and importance. It also holds three checklists, safe confirms, safe measures and
 * deal measures, each kept both as a text field and as a child collection. The ForeignKey
 * attributes on the collections name OPERATION_LINK_ID on each child type, so child items join
 * back to their link by that id.
 */
using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 作业环节: a link of an operation step, in a production unit (MineType, a FMProductionUnit number).
    /// </summary>
    public class T_HM_OPERATION_LINK : EntityBase
    {
        public Guid? OPERATION_STEP_ID { get; set; }

        /// <summary>
        /// An int holding a FMProductionUnit number rather than the enum itself; null leaves the
        /// unit unset.
        /// </summary>
        public int? MineType { get; set; }

        public DisableStatusEnum IS_RUN { get; set; }

        /// <summary>
        /// The three text fields sit beside the Nav_SafeConfirms, Nav_SafeMeasures and
        /// Nav_DealMeasures collections of the same checklists.
        /// </summary>
        public string SafeConfirmsStr { get; set; }

        public string SafeMeasuresStr { get; set; }

        public string DealMeasuresStr { get; set; }

        public CycleEnum CYCLE_TYPE { get; set; }

        public int STATUS { get; set; }

        public int IS_IMPORTANT { get; set; }

        /// <summary>
        /// A null id here differs from a link whose permit type is the one named "无".
        /// </summary>
        public Guid? WORK_PERMIT_TYPE_ID { get; set; }

        public int AUDIT_LEVEL { get; set; }

        [ForeignKey(nameof(OPERATION_STEP_ID))]
        public T_HM_OPERATION_STEP Nav_OperationStep { get; set; }

        [ForeignKey(nameof(WORK_PERMIT_TYPE_ID))]
        public T_HM_WORK_PERMIT_TYPE Nav_WorkPermitType { get; set; }

        [ForeignKey(nameof(T_HM_OPERATION_TASK_SAFE_CONFIRM.OPERATION_LINK_ID))]
        public ICollection<T_HM_OPERATION_TASK_SAFE_CONFIRM> Nav_SafeConfirms { get; set; }

        [ForeignKey(nameof(T_HM_OPERATION_TASK_SAFE_MEASURE.OPERATION_LINK_ID))]
        public ICollection<T_HM_OPERATION_TASK_SAFE_MEASURE> Nav_SafeMeasures { get; set; }

        [ForeignKey(nameof(T_HM_OPERATION_TASK_DEAL_MEASURE.OPERATION_LINK_ID))]
        public ICollection<T_HM_OPERATION_TASK_DEAL_MEASURE> Nav_DealMeasures { get; set; }
    }
}
