using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 岗位: a post that people hold.
    /// </summary>
    public class T_FM_USER_POST : EntityBase
    {
        public string NAME { get; set; }
    }
}
