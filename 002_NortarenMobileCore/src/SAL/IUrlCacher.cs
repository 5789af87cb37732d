/*
 * Caching contract for URLs: report the cached size, or load the content asynchronously as a
 * string.
 */
using System.Threading.Tasks;

namespace Nortaren.Mobile.Core.SAL
{
    public interface IUrlCacher
    {
        long GetSizeInCache(string url, byte cachePriority = 0);

        Task<string> LoadAsync(string url, byte cachePriority = 0, string conferenceName = "");
    }
}
