using NORNEZA.MS.Domain.Entities.BI;
using System;
using System.Collections.Generic;

namespace NORNEZA.BaseData.Domain.IServices
{
    public interface IBIBSSafeCheckService
    {
        /// <summary>
        /// Computes an organisation's safety-check statistics of the year up to dtNow: the monthly
        /// rows, the rows per check type, the summary (CODE "BI002_BSSAFECHECK") and a run log.
        /// The rows are new and not saved.
        /// </summary>
        bool SafeCheckGet(Guid orgId, DateTime dtNow, ref List<T_BI_BSSAFECHECK> listSafeCheck, ref List<T_BI_BSCHECKTYPE> listCheckType, ref List<T_BI_SUMMARY> listSummary, ref T_BI_RUNLOG runLog);
    }
}
