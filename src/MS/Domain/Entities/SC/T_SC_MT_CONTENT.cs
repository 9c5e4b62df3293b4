using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 议题内容: an item of an agenda, with the points to check under it.
    /// </summary>
    public class T_SC_MT_CONTENT : EntityBase
    {
        public Guid CONTENT_NAME_ID { get; set; }

        public string NAME { get; set; }

        [ForeignKey(nameof(T_SC_MT_CONTENT_DEAL.CONTENT_ID))]
        public ICollection<T_SC_MT_CONTENT_DEAL> Nav_ListContentDeal { get; set; }
    }
}
