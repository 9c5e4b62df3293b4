using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 人员: a person.
    /// </summary>
    public class T_FM_PERSON : EntityBase
    {
        public string NAME { get; set; }
    }
}
