using System.Collections.Concurrent;

namespace NORNEZA.WebApi.Models
{
    /// <summary>
    /// The completion targets read by the target pages, kept between requests under the name of
    /// their table until a save of targets clears them.
    /// </summary>
    public class FM_CACHE
    {
        public ConcurrentDictionary<string, object> Items { get; } = new ConcurrentDictionary<string, object>();
    }
}
