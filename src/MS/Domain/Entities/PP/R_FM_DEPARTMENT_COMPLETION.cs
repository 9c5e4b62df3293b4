/*
 * Carries a unit's completion targets and counts and turns them into a CompletionRow keyed by id,
 * name and parent id. GetResult builds a CompletionKey from ID and the name and parent id it is
 * passed. The protected generic Result then copies every count, both targets and TYPE into a row
 * with whatever key it is given, which lets the team subclasses supply their own key types.
 */
using NORNEZA.WebApi.Models;

namespace NORNEZA.MS.Domain.Entities.PP
{
    /// <summary>
    /// A department's completion target and the summed counts of the forms of its teams.
    /// </summary>
    public class R_FM_DEPARTMENT_COMPLETION
    {
        public Guid ID { get; set; }

        /// <summary>
        /// Targets pass through as nullable decimals; a fallback made by GetCompletion keeps both
        /// null and every count zero.
        /// </summary>
        public decimal? YEAR_TARGET { get; set; }

        public decimal? MONTH_TARGET { get; set; }

        public string TYPE { get; set; }

        public int TOTAL_COUNT { get; set; }

        public int WAITTING_COUNT { get; set; }

        public int FINISH_COUNT { get; set; }

        public int ONTIME_COUNT { get; set; }

        public int OVERTIME_COUNT { get; set; }

        public CompletionRow<CompletionKey<Guid?, string, Guid?>, int, int, int, int, int> GetResult(string name, Guid? parentId)
        {
            return Result(new CompletionKey<Guid?, string, Guid?> { ID = ID, NAME = name, PARENT_ID = parentId });
        }

        /// <summary>
        /// The values are copied when the row is built, so later changes to this object's counts do
        /// not reach that row.
        /// </summary>
        protected CompletionRow<TKey, int, int, int, int, int> Result<TKey>(TKey key)
        {
            return new CompletionRow<TKey, int, int, int, int, int>
            {
                Key = key,
                TOTAL_COUNT = TOTAL_COUNT,
                WAITTING_COUNT = WAITTING_COUNT,
                FINISH_COUNT = FINISH_COUNT,
                ONTIME_COUNT = ONTIME_COUNT,
                OVERTIME_COUNT = OVERTIME_COUNT,
                YEAR_TARGET = YEAR_TARGET,
                MONTH_TARGET = MONTH_TARGET,
                TYPE = TYPE
            };
        }
    }
}
