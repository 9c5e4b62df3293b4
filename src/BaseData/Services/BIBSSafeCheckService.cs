/*
 * Builds an organisation's safety-check statistics for the year so far. It reads that year's
 * checks once, then counts them in memory three ways: per month, per check type and as one
 * summary. It also builds a run log that counts the rows it made. Nothing is added to the context,
 * so saving the rows is up to the caller.
 */
using Microsoft.EntityFrameworkCore;
using NORNEZA.BaseData.Domain.Enums;
using NORNEZA.BaseData.Domain.IServices;
using NORNEZA.Migrations;
using NORNEZA.MS.Domain.Entities.BI;
using NORNEZA.MS.Domain.Entities.BS;
using NORNEZA.MS.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORNEZA.BaseData.Services
{
    public class BIBSSafeCheckService : IBIBSSafeCheckService
    {
        /// <summary>
        /// Keys both the summary row and the run log, so the two can be matched.
        /// </summary>
        private const string Code = "BI002_BSSAFECHECK";

        private readonly MigrationContext context;

        public BIBSSafeCheckService(MigrationContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Counts the organisation's enabled checks made from 1 January up to dtNow: per month, per
        /// check type (in NUM order, the types that have checks), and in one summary with the
        /// completion rates.
        /// </summary>
        public bool SafeCheckGet(Guid orgId, DateTime dtNow, ref List<T_BI_BSSAFECHECK> listSafeCheck, ref List<T_BI_BSCHECKTYPE> listCheckType, ref List<T_BI_SUMMARY> listSummary, ref T_BI_RUNLOG runLog)
        {
            var dtYearBegin = new DateTime(dtNow.Year, 1, 1);
            // The range is inclusive at both ends, so a check stamped exactly at dtNow counts.
            // Rows without a create time fail the date test, which lets the month grouping below
            // read CREATE_TIME.Value.
            var checks = context.Set<T_BS_SAFE_CHECK>().AsNoTracking()
                .Where(e => e.ORG_ID == orgId && !e.IS_DELETED && e.ENABLE_STATUS == (int)EnableStatus.Enabled
                    && e.CREATE_TIME >= dtYearBegin && e.CREATE_TIME <= dtNow).ToList();

            // There is one row for each month from January to dtNow's month, and months without
            // checks get zero counts. For example, a dtNow in March gives three rows.
            listSafeCheck = Enumerable.Range(1, dtNow.Month).Select(month =>
            {
                var monthChecks = checks.Where(e => e.CREATE_TIME.Value.Month == month).ToList();
                return new T_BI_BSSAFECHECK
                {
                    ORG_ID = orgId,
                    YEAR = dtNow.Year,
                    MONTH = month,
                    CHECK_COUNT = monthChecks.Count,
                    FINISH_COUNT = monthChecks.Count(e => e.STATECHECK == SafeCheckState.Finished),
                    INTTIME_COUNT = monthChecks.Count(e => e.ISFINISHINTTIME),
                    CREATE_TIME = DateTime.Now
                };
            }).ToList();

            // Every check type is loaded in NUM order, without an organisation filter. The list is
            // then cut in memory to the types that have at least one of this year's checks, so the
            // NUM order is kept.
            listCheckType = context.Set<T_BS_CHECK_TYPE>().AsNoTracking().OrderBy(e => e.NUM).ToList()
                .Where(type => checks.Any(e => e.CHECK_TYPE_ID == type.ID))
                .Select(type => new T_BI_BSCHECKTYPE
                {
                    ORG_ID = orgId,
                    YEAR = dtNow.Year,
                    CHECK_TYPE_ID = type.ID,
                    NAME = type.NAME,
                    NUM = type.NUM,
                    CHECK_COUNT = checks.Count(e => e.CHECK_TYPE_ID == type.ID),
                    FINISH_COUNT = checks.Count(e => e.CHECK_TYPE_ID == type.ID && e.STATECHECK == SafeCheckState.Finished),
                    CREATE_TIME = DateTime.Now
                }).ToList();

            // Count2 counts checks flagged as finished in time whatever their state. Count3 counts
            // finished checks without that flag, and Count4 counts every check not finished.
            var summary = new T_BI_SUMMARY
            {
                ORG_ID = orgId,
                CODE = Code,
                PART = 1,
                NUM = 1,
                Parameter1 = "计划检查数",
                Parameter2 = "按时已办",
                Parameter3 = "超时已办",
                Parameter4 = "未完成数",
                Parameter5 = "完成率",
                Parameter6 = "及时完成率",
                Count1 = checks.Count,
                Count2 = checks.Count(e => e.ISFINISHINTTIME),
                Count3 = checks.Count(e => !e.ISFINISHINTTIME && e.STATECHECK == SafeCheckState.Finished),
                Count4 = checks.Count(e => e.STATECHECK != SafeCheckState.Finished),
                CREATE_TIME = DateTime.Now
            };
            // With no checks the rate is fixed at 100% rather than dividing by zero. Otherwise, 8
            // checks with 5 in time and 1 late give 6 / 8 = 75%.
            summary.Parameter7 = summary.Count1 < 1 ? "100%" : Math.Round(100.00 * (summary.Count2 + summary.Count3) / summary.Count1, 2) + "%";
            // On the same numbers this gives 5 / 8 = 62.5%, rounded to two decimals.
            summary.Parameter8 = summary.Count1 < 1 ? "100%" : Math.Round(100.00 * summary.Count2 / summary.Count1, 2) + "%";
            listSummary = new List<T_BI_SUMMARY> { summary };

            // DATA_COUNT adds the month rows, the type rows and the one summary. For example,
            // March with two check types gives 3 + 2 + 1 = 6.
            runLog = new T_BI_RUNLOG
            {
                ORG_ID = orgId,
                CODE = Code,
                RUN_TIME = dtNow,
                DATA_COUNT = listSafeCheck.Count + listCheckType.Count + listSummary.Count,
                CREATE_TIME = DateTime.Now
            };
            return true;
        }
    }
}
