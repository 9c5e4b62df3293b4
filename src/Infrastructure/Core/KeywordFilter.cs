namespace NORNEZA.Infrastructure.Core
{
    /// <summary>
    /// The JSON body of a job.
    /// </summary>
    public class KeywordFilter : BaseFilter
    {
        public KeywordFilter() { }

        public KeywordFilter(string keyword)
        {
            Keyword = keyword;
        }

        public KeywordFilter(Guid? orgId) : base(orgId) { }

        /// <summary>Whether the text holds the keyword, in any case; every text matches no keyword.</summary>
        public bool Verify(string text)
        {
            return string.IsNullOrEmpty(Keyword) || (text ?? "").Contains(Keyword, StringComparison.OrdinalIgnoreCase);
        }
    }
}
