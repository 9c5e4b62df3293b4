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
    }
}
