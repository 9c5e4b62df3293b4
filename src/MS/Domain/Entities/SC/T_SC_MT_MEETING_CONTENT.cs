using NORNEZA.Infrastructure.Core;
using System.ComponentModel.DataAnnotations.Schema;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 会议内容: an agenda a meeting takes up.
    /// </summary>
    public class T_SC_MT_MEETING_CONTENT : EntityBase
    {
        public Guid MEETING_ID { get; set; }

        public Guid CONTENTNAME_ID { get; set; }

        [ForeignKey(nameof(CONTENTNAME_ID))]
        public T_SC_MT_CONTENT_NAME Nav_ContentName { get; set; }
    }
}
