using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.OG
{
    /// <summary>
    /// 相关方资质情况: the qualifications of a related party.
    /// </summary>
    public class T_OG_RELATED_QUALIFICATION : EntityBase
    {
        public Guid? RELATED_ID { get; set; }

        [ForeignKey(nameof(RELATED_ID))]

        public T_OG_RELATED Nav_Related { get; set; }
    }
}
