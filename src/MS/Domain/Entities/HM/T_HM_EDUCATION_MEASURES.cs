using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 培训教育措施: a measure of the dictionary.
    /// </summary>
    public class T_HM_EDUCATION_MEASURES : EntityBase
    {
        public string NAME { get; set; }
    }
}
