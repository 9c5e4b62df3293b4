using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// A person working a scheduled shift.
    /// </summary>
    public class T_FM_DEPARTMENT_SCHEDULING_DETAIL : EntityBase
    {
        public Guid DEPARTMENT_SCHEDULING_ID { get; set; }

        public Guid? PERSON_ID { get; set; }
    }
}
