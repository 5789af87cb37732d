/*
 * Holds app-wide settings: the service address, read once from the NORTAREN_SERVICE_URL
 * environment variable with a fixed fallback, plus the app name and version, which are set at
 * runtime.
 */
using Android.Graphics;
using Nortaren.Mobile.Core.BL;

namespace Nortaren.Mobile.Core
{
    public class CoreConstants
    {
        public static readonly string ServiceBaseUrl = System.Environment.GetEnvironmentVariable("NORTAREN_SERVICE_URL") ?? "http://web.apps.example";

        public static string ServiceUrl
        {
            // Recomputed on each read from ServiceBaseUrl; a base of B yields B/Services/V2/api.
            get { return string.Format("{0}/Services/V2/api", ServiceBaseUrl); }
        }

        public static string AppInternalName
        {
            get;
            set;
        }

        public static double AppVersion
        {
            get;
            set;
        }

        public const int ChatPort = 5555;

        public const byte PreloadPriorityLevel = 1;

        public const string Platform = "Android";
    }
}
