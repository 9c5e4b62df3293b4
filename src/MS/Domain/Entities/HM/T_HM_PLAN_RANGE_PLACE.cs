using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.HM
{
    /// <summary>
    /// 安全检查计划地点: a place of a safety-check plan; AREA_TYPE is 装置 (unit) or 厂区 (plant area).
    /// </summary>
    public class T_HM_PLAN_RANGE_PLACE : EntityBase
    {
        public Guid PLAN_ID { get; set; }

        public string AREA_TYPE { get; set; }
    }
}
