using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    /// <summary>
    /// 隐患整改记录: the rectification of a reported hazard; DEALSITUATION 40 is done.
    /// </summary>
    public class T_BS_RISK_SUBMIT_CONTENT_DEAL : EntityBase
    {
        public int DEALSITUATION { get; set; }

        public int IS_OVERTIME { get; set; }

        public Guid FORM_INSTANCE_ID { get; set; }
    }
}
