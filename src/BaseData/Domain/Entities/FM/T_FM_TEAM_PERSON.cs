/*
 * Links one team to one person.
 */
using NORNEZA.Infrastructure.Core;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 班组人员: a member of a team.
    /// </summary>
    public class T_FM_TEAM_PERSON : EntityBase
    {
        /// <summary>
        /// TEAM_ID is required while PERSON_ID is nullable, so a row may name no person.
        /// </summary>
        public Guid TEAM_ID { get; set; }

        public Guid? PERSON_ID { get; set; }

        [ForeignKey(nameof(PERSON_ID))]
        public T_FM_PERSON Nav_Person { get; set; }
    }
}
