using NORNEZA.Infrastructure.Core;
using NORNEZA.MS.Domain.Enums;

namespace NORNEZA.MS.Domain.Entities.SC
{
    /// <summary>
    /// 参会人员: a person invited to a meeting, with the answer.
    /// </summary>
    public class T_SC_MT_MEETING_PALL : EntityBase
    {
        public Guid MEETING_ID { get; set; }

        public Guid? USER_ID { get; set; }

        public JoinTaskResult? JOINRESULT { get; set; }

        public PersonNature PERSONNATURE { get; set; }

        public SCMEETINGPERSONTYPE PERSONTYPE { get; set; }
    }
}
