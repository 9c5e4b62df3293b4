using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 人员: a person.
    /// </summary>
    public class T_FM_PERSON : EntityBase
    {
        public string NAME { get; set; }

        public Guid? POST_ID { get; set; }

        [InverseProperty(nameof(T_FM_USER.Nav_Person))]
        public T_FM_USER Nav_User { get; set; }
    }
}
