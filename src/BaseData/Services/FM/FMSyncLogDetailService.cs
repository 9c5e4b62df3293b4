/*
 * Writes one detail row for each job call under the sync log named in the request's items, and
 * passes the row count back through the same dictionary.
 */
using NORNEZA.BaseData.Domain.Entities.FM;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Migrations;
using System;
using System.Collections.Generic;

namespace NORNEZA.BaseData.Services.FM
{
    public class FMSyncLogDetailService : IFMSyncLogDetailService
    {
        private readonly MigrationContext context;

        public FMSyncLogDetailService(MigrationContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Adds a detail row under the sync log that the request filter put in the request's items
        /// ("syncID"), and hands the count to that log ("Count" becomes its DATA_COUNT).
        /// </summary>
        public void InsertSyncLogDetail(IDictionary<object, object> items, string traceIdentifier, Guid? orgId, int dataCount, string syncParam)
        {
            // Forwards with no kind of run and no task, so SYNC_TYPE and TASK_ID are stored as
            // null.
            InsertSyncLogDetail(items, traceIdentifier, orgId, dataCount, syncParam, null);
        }

        public void InsertSyncLogDetail(IDictionary<object, object> items, string traceIdentifier, Guid? orgId, int dataCount, string syncParam, SyncLogType? type, Guid? taskId = null)
        {
            // Set before the row is built, so the count reaches the dictionary even if saving
            // fails; an earlier Count is overwritten.
            items["Count"] = dataCount;
            // The value under "syncID" must be a boxed Guid or null, or the cast throws. A missing
            // key leaves SYNC_LOG_ID null.
            context.Add(new T_FM_SYNC_LOG_DETAIL
            {
                SYNC_LOG_ID = items.TryGetValue("syncID", out object syncId) ? (Guid?)syncId : null,
                TRACEIDENTIFIER = traceIdentifier,
                ORG_ID = orgId,
                DATA_COUNT = dataCount,
                SYNC_PARAM = syncParam,
                SYNC_TYPE = (int?)type,
                TASK_ID = taskId,
                CREATE_TIME = DateTime.Now
            });
            // Saves every change pending on the shared context, not only this row.
            context.SaveChanges();
        }
    }
}
