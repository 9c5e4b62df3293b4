/*
 * One run of a job from START_TIME to END_TIME, with its parameters, row count and outcome.
 */
using NORNEZA.Infrastructure.Core;
using System;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>
    /// 同步日志: one call of a job, from its start to its end.
    /// </summary>
    public class T_FM_SYNC_LOG : EntityBase
    {
        public DateTime START_TIME { get; set; }

        public DateTime END_TIME { get; set; }

        public string API_NAME { get; set; }

        public string SYNC_PARAM { get; set; }

        /// <summary>
        /// Stored on its own; nothing here sums the detail rows' DATA_COUNT into it.
        /// </summary>
        public int DATA_COUNT { get; set; }

        /// <summary>
        /// False on a new row until set.
        /// </summary>
        public bool IS_SUCCESS { get; set; }

        public int ENTITY_ORG_TPYE { get; set; }

        public int FLOW_STATUS { get; set; }

        public int FLOW_SEND_STATUS { get; set; }

        public string TRACEIDENTIFIER { get; set; }

        public string TRACEIDENTIFIERED { get; set; }

        public bool ISINSERT { get; set; }
    }
}
