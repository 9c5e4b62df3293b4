using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 组织架构图: a unit of the org chart, of a chart type.
    /// </summary>
    public class T_FM_ORG_CHART : EntityBase
    {
        public Guid CHART_TYPE { get; set; }
    }
}
