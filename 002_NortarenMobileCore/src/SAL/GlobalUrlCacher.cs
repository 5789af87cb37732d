/*
 * Exposes one shared IUrlCacher through a static field, which stays null until assigned.
 */
using Nortaren.Mobile.Core.SAL;

namespace Nortaren.Mobile.Core.SAL
{
    public static class GlobalUrlCacher
    {
        public static IUrlCacher Cacher;
    }
}
