using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 组织架构类型: TYPE 30 is the top-level unit, 40 a team.
    /// </summary>
    public class T_FM_CHART_TYPE : EntityBase
    {
        public int TYPE { get; set; }
    }
}
