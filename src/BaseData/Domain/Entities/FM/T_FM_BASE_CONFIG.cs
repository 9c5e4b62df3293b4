using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// An organisation's base configuration; its ID is the organisation's ID.
    /// </summary>
    public class T_FM_BASE_CONFIG : EntityBase
    {
        public int CALENDAR_DAYS { get; set; }
    }
}
