using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 工程技术措施: a measure of the dictionary.
    /// </summary>
    public class T_HM_ENGINEERING_MEASURES : EntityBase
    {
        public string NAME { get; set; }
    }
}
