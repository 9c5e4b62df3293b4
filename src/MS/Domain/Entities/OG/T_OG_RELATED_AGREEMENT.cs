using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.OG
{
    /// <summary>
    /// 相关方合同/协议: an agreement with a related party, valid until END_TIME.
    /// </summary>
    public class T_OG_RELATED_AGREEMENT : EntityBase
    {
        public string NAME { get; set; }

        public DateTime? END_TIME { get; set; }

        public Guid? RELATED_ID { get; set; }

        [ForeignKey(nameof(RELATED_ID))]

        public T_OG_RELATED Nav_Related { get; set; }
    }
}
