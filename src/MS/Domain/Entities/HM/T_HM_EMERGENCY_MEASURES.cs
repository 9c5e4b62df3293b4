using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 应急处置措施: a measure of the dictionary.
    /// </summary>
    public class T_HM_EMERGENCY_MEASURES : EntityBase
    {
        public string NAME { get; set; }
    }
}
