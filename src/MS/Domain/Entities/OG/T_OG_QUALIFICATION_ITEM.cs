using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.OG
{
    /// <summary>
    /// 资质项: a kind of qualification.
    /// </summary>
    public class T_OG_QUALIFICATION_ITEM : EntityBase
    {
        public string NAME { get; set; }
    }
}
