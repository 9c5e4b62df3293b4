using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 枚举: an entry of a named list of values kept in the database.
    /// </summary>
    public class T_FM_ENUMS : EntityBase
    {
        public string CODE { get; set; }

        public string NAME { get; set; }

        public int VALUE { get; set; }

        public int NUM { get; set; }
    }
}
