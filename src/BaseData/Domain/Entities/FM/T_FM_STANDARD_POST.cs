using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 标准岗位: the number of posts of a unit of the org chart; TYPE is the ESTIMATED_TYPE_ENUM.
    /// </summary>
    public class T_FM_STANDARD_POST : EntityBase
    {
        public Guid? ORG_CHART_ID { get; set; }

        public int TYPE { get; set; }

        public int? NUM { get; set; }
    }
}
