/*
 * One person on one scheduling row.
 */
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// A person working a scheduled shift.
    /// </summary>
    public class T_FM_DEPARTMENT_SCHEDULING_DETAIL : EntityBase
    {
        /// <summary>
        /// Required key of the scheduling row; the person may be null.
        /// </summary>
        public Guid DEPARTMENT_SCHEDULING_ID { get; set; }

        public Guid? PERSON_ID { get; set; }

        [ForeignKey(nameof(PERSON_ID))]
        public T_FM_PERSON Nav_Person { get; set; }
    }
}
