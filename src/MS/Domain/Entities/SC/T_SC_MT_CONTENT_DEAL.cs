using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 议题内容处理项: a point to check under an agenda item.
    /// </summary>
    public class T_SC_MT_CONTENT_DEAL : EntityBase
    {
        public Guid CONTENT_ID { get; set; }

        public string NAME { get; set; }
    }
}
