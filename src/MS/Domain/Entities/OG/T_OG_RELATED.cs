using NORNEZA.Infrastructure.Core;
using NORNEZA.BaseData.Domain.Entities.FM;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.OG
{
    /// <summary>
    /// 相关方: a related party (contractor), with the user who answers for it.
    /// </summary>
    public class T_OG_RELATED : EntityBase
    {
        public string NAME { get; set; }

        public Guid? USER_ID { get; set; }

        [ForeignKey(nameof(USER_ID))]

        public T_FM_USER Nav_User { get; set; }
    }
}
