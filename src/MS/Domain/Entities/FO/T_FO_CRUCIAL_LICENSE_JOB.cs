/*
 * Maps a crucial or licensed job and the rows that depend on it: persons, safe confirmations, safe
 * measures and deal measures each point back to the job through their own CRUCIAL_LICENSE_JOB_ID,
 * which the ForeignKey attributes on the four collections name.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.FO
{
    /// <summary>
    /// 关键许可作业: a crucial or licensed job of an operation step; IS_PUBLISH is a PublishEnum.
    /// </summary>
    public class T_FO_CRUCIAL_LICENSE_JOB : EntityBase
    {
        /// <summary>
        /// IS_PUBLISH is stored as a plain int, not as the enum type, so this class rejects no
        /// out-of-range value.
        /// </summary>
        public int IS_PUBLISH { get; set; }

        public Guid? OPERATION_STEP_ID { get; set; }

        public string JOB_LOCATION { get; set; }

        public Guid? APPLY_USER_ID { get; set; }

        public Guid? MONITOR_USER_ID { get; set; }

        public Guid? CREATER_ID { get; set; }

        /// <summary>
        /// nameof ties each attribute to the property on the dependent class, so renaming
        /// CRUCIAL_LICENSE_JOB_ID there updates these mappings too; this collection is a List,
        /// while the other three are ICollection.
        /// </summary>
        [ForeignKey(nameof(T_FO_CRUCIAL_LICENSE_PERSON.CRUCIAL_LICENSE_JOB_ID))]
        public List<T_FO_CRUCIAL_LICENSE_PERSON> Nav_CrucialLicensePerson { get; set; }

        public int IS_OVERTIME { get; set; }

        public int SAVE_STATE { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }

        public Guid LICENSE_JOB_ID { get; set; }

        public string CODE { get; set; }

        public int IS_AUTO { get; set; }

        public int AUDIT_LEVEL { get; set; }

        [ForeignKey(nameof(T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM.CRUCIAL_LICENSE_JOB_ID))]
        public ICollection<T_FO_CRUCIAL_LICENSE_SAFE_CONFIRM> Nav_SafeConfirms { get; set; }

        [ForeignKey(nameof(T_FO_CRUCIAL_LICENSE_SAFE_MEASURE.CRUCIAL_LICENSE_JOB_ID))]
        public ICollection<T_FO_CRUCIAL_LICENSE_SAFE_MEASURE> Nav_SafeMeasures { get; set; }

        [ForeignKey(nameof(T_FO_CRUCIAL_LICENSE_DEAL_MEASURE.CRUCIAL_LICENSE_JOB_ID))]
        public ICollection<T_FO_CRUCIAL_LICENSE_DEAL_MEASURE> Nav_DealMeasures { get; set; }
        public Guid? DEPARTMENT_ID { get; set; }
    }
}
