using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 班组: a team, with its charge person.
    /// </summary>
    public class T_FM_TEAM : EntityBase
    {
        public string NAME { get; set; }

        public int ENABLE_STATUS { get; set; }

        public Guid? DEPARTMENT_ID { get; set; }

        public Guid? CHARGE_PERSON_ID { get; set; }

        [ForeignKey(nameof(DEPARTMENT_ID))]
        public T_FM_DEPARTMENT Nav_Department { get; set; }

        [ForeignKey(nameof(CHARGE_PERSON_ID))]
        public T_FM_PERSON Nav_ChargePerson { get; set; }

        /// <summary>101 a class team, 102 a team.</summary>
        public int TYPE { get; set; }

        public string TEAM_NAMESHORT { get; set; }

        /// <summary>The name under the column name of the completion pages.</summary>
        [NotMapped]
        public string TEAM_NAME { get => NAME; set => NAME = value; }
    }
}
