using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 管理措施: a measure of the dictionary.
    /// </summary>
    public class T_HM_MANAGEMENT_MEASURES : EntityBase
    {
        public string NAME { get; set; }
    }
}
