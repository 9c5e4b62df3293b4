/*
 * A login account tied to a department, an approval role and a person record.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 用户: a user, with the phone that SMS reminders go to.
    /// </summary>
    public class T_FM_USER : EntityBase
    {
        /// <summary>
        /// Read with UserStatus: 0 Yes is enabled, 1 No is not.
        /// </summary>
        public int ENABLE_STATUS { get; set; }

        /// <summary>
        /// Number that SMS reminders are sent to.
        /// </summary>
        public string PHONE { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        [ForeignKey(nameof(DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_Department { get; set; }

        public string NAME { get; set; }

        public string CODE { get; set; }

        public Guid? APPROVE_ROLE_ID { get; set; }

        [ForeignKey(nameof(APPROVE_ROLE_ID))]
        public T_PF_APPROVAL_ROLE Nav_ApproveRole { get; set; }

        /// <summary>
        /// Pairs with T_FM_PERSON.Nav_User, making the two records one person.
        /// </summary>
        public Guid? PERSON_ID { get; set; }

        [ForeignKey(nameof(PERSON_ID))]
        public T_FM_PERSON Nav_Person { get; set; }
    }
}
