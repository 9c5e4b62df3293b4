using NORNEZA.BaseData.Domain.Enums;
using System;
using System.Collections.Generic;

namespace NORNEZA.BaseData.Domain.IServices.FM
{
    public interface IFMSyncLogDetailService
    {
        /// <summary>
        /// Records how many rows a job wrote, tied to the request's sync log.
        /// </summary>
        void InsertSyncLogDetail(IDictionary<object, object> items, string traceIdentifier, Guid? orgId, int dataCount, string syncParam);

        /// <summary>The same, with the kind of run and the sync task it belongs to.</summary>
        void InsertSyncLogDetail(IDictionary<object, object> items, string traceIdentifier, Guid? orgId, int dataCount, string syncParam, SyncLogType? type, Guid? taskId = null);
    }
}
