using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 个体防护措施: a measure of the dictionary.
    /// </summary>
    public class T_HM_INDIVIDUAL_MEASURES : EntityBase
    {
        public string NAME { get; set; }
    }
}
