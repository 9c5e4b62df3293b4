using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.OG
{
    /// <summary>
    /// 相关方人员: a person of a related party and the certificate valid until VALIDITY_TIME.
    /// </summary>
    public class T_OG_RELATED_USER : EntityBase
    {
        public string NAME { get; set; }

        public string CERTIFICATE_NAME { get; set; }

        public DateTime? VALIDITY_TIME { get; set; }

        public Guid? RELATED_ID { get; set; }

        [ForeignKey(nameof(RELATED_ID))]

        public T_OG_RELATED Nav_Related { get; set; }
    }
}
