using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 会议议题: a named agenda with its items.
    /// </summary>
    public class T_SC_MT_CONTENT_NAME : EntityBase
    {
        public string NAME { get; set; }

        [ForeignKey(nameof(T_SC_MT_CONTENT.CONTENT_NAME_ID))]
        public ICollection<T_SC_MT_CONTENT> Nav_ListContent { get; set; }
    }
}
