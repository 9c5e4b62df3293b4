/*
 * Hands out dated serial codes for one organisation and code type. It keeps one tracked rule per
 * scope and advances its CURRENT_SERIAL in memory.
 */
using NORNEZA.BaseData.Domain.Entities;
using NORNEZA.BaseData.Domain.IServices.FM;
using NORNEZA.Infrastructure.Core;
using NORNEZA.Migrations;
using System;
using System.Linq;

namespace NORNEZA.BaseData.Services.FM
{
    public class PFCodeRuleService : IPFCodeRuleService
    {
        private readonly MigrationContext context;

        public PFCodeRuleService(MigrationContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Codes of the form prefix + date + four-digit serial, from the organisation's rule of the
        /// code type (made where it has none). The advanced serial is saved with the caller's rows.
        /// </summary>
        public string NewGenSerial(SystemCodeFilter filter)
        {
            // Local is searched first, so repeated calls before one save share a rule and keep
            // counting instead of rereading the stored serial.
            var rule = context.Set<T_PF_CODE_RULE>().Local.FirstOrDefault(t => t.ORG_ID == filter.OrgId && t.CODE_TYPE == filter.CodeType)
                ?? context.Set<T_PF_CODE_RULE>().FirstOrDefault(t => t.ORG_ID == filter.OrgId && t.CODE_TYPE == filter.CodeType);
            if (rule == null)
            {
                // A new rule has serial 0, so its first code ends in 0001.
                rule = new T_PF_CODE_RULE { ORG_ID = filter.OrgId, CODE_TYPE = filter.CodeType, PREFIX = "", CREATE_TIME = DateTime.Now };
                context.Add(rule);
            }
            else if (context.Entry(rule).State != Microsoft.EntityFrameworkCore.EntityState.Added)
            {
                // A rule loaded from the database is Unchanged; marking it Modified makes the
                // caller's save write the new serial. A rule still Added stays an insert.
                context.Entry(rule).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            }
            // A Count below 1 still makes one code. Example: serial 12 and Count 2 give codes
            // ending in 0013 and 0014. D4 pads but never cuts.
            var codes = Enumerable.Range(1, Math.Max(filter.Count, 1)).Select(i => rule.PREFIX + DateTime.Now.ToString("yyyyMMdd") + (rule.CURRENT_SERIAL + i).ToString("D4")).ToList();
            // Serial 12 becomes 14, so the next call starts at 0015.
            rule.CURRENT_SERIAL += codes.Count;
            return string.Join(",", codes);
        }
    }
}
