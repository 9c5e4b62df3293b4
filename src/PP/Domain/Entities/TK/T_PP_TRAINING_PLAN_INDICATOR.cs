/*
 * One row of training figures for a department under an account; Nav_Account is a single
 * navigation, so FacadeDbContext.Queryable includes the account row whenever these rows are read
 * through it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.PP.Domain.Entities.TK
{
    /// <summary>
    /// 培训计划指标: the training figures of a department for an account.
    /// </summary>
    public class T_PP_TRAINING_PLAN_INDICATOR : EntityBase
    {
        public Guid? DEPARTMENT_ID { get; set; }

        public Guid? ACCOUNT_ID { get; set; }

        public decimal ACTUAL_ATTENDANCE_RATE { get; set; }

        public decimal ACTUAL_ATTENDANCE_AVERAGE { get; set; }

        public decimal EXAMINATION_PASS_RATE { get; set; }

        public decimal POST_QUALIFICATION_RATE { get; set; }

        public decimal SHOULD_ATTENDANCE_AVERAGE { get; set; }

        public int PERSON_NUMBER { get; set; }

        /// <summary>
        /// ACCOUNT_ID is the key column of this navigation; it is nullable, so a row may have no
        /// account, and Nav_Account is then null.
        /// </summary>
        [ForeignKey(nameof(ACCOUNT_ID))]
        public T_PP_TRAINING_PLAN_INDICATOR_ACCOUNT Nav_Account { get; set; }
    }
}
