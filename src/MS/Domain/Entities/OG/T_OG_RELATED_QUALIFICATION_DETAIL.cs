/*
 * Holds one qualification of a related party. It points to its parent qualification record and to
 * a qualification item, each through a nullable id with a navigation bound to it.
 */
using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.OG
{
    /// <summary>
    /// 资质明细: one qualification of a related party, valid until VALID_PERIOD.
    /// </summary>
    public class T_OG_RELATED_QUALIFICATION_DETAIL : EntityBase
    {
        public Guid? QUALIFICATION_ID { get; set; }

        [ForeignKey(nameof(QUALIFICATION_ID))]

        public T_OG_RELATED_QUALIFICATION Nav_Qualification { get; set; }

        public Guid? ITEM_ID { get; set; }

        [ForeignKey(nameof(ITEM_ID))]

        public T_OG_QUALIFICATION_ITEM Nav_Item { get; set; }

        /// <summary>
        /// A null VALID_PERIOD leaves the qualification without an expiry date.
        /// </summary>
        public DateTime? VALID_PERIOD { get; set; }
    }
}
