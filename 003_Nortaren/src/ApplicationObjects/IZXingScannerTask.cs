/*
 * Starts a scan and asynchronously yields its result as a string.
 */
using System.Threading.Tasks;

namespace Nortaren.ApplicationObjects
{
    public interface IZXingScannerTask
    {
        Task<string> Scan();
    }
}
