// Test set-up: before any Core static constructor runs, HOME points at a fresh folder for this run, so the
// database that Core keeps under MyDocuments ($HOME/Documents, used only when it exists) is the run's own.
// Core keeps one static database and static caches, so tests run one at a time.
// NORTAREN_SERVICE_URL points Core's ServiceClient (and NORTAREN_MEDIA_URL the image resizer) at a free loopback port
// where tests start the CMS stand-in,
// and an inline main-thread dispatcher stands in for the UI thread that UpdateManager resolves.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.ApplicationObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nortaren.Tests
{
    internal static class TestEnvironment
    {
        internal static int ServicePort { get; private set; }

        /// <summary>Runs the main-thread work at once on the caller's thread.</summary>
        internal static readonly IMvxMainThreadDispatcher Inline = new InlineDispatcher();

        [ModuleInitializer]
        internal static void Initialize()
        {
            var home = Path.Combine(Path.GetTempPath(), "nortaren-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ServicePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("NORTAREN_SERVICE_URL", "http://127.0.0.1:" + ServicePort);
            Environment.SetEnvironmentVariable("NORTAREN_MEDIA_URL", "http://127.0.0.1:" + ServicePort);
            Mvx.RegisterSingleton(Inline);
        }

        /// <summary>
        /// Waits until the votes the app queued have gone to the CMS stand-in, syncing as VotesManager's timer would, so that
        /// no vote is still on its way when the stand-in stops.
        /// </summary>
        internal static void WaitForVotesSent()
        {
            var syncRunning = typeof(VotesManager).GetField("syncInProgress", BindingFlags.NonPublic | BindingFlags.Static);
            ViewModelTests.WaitFor(() =>
            {
                if ((bool)syncRunning.GetValue(null))
                    return false;
                if (!DataManager.GetSystemItems("Votes").Any())
                    return true;
                VotesManager.SyncVotes();
                return false;
            });
        }

        /// <summary>
        /// A menu entry's banners rotate on timers that end with the app's process on a device; here the process goes on,
        /// and where view models of earlier tests may have opened a menu entry, a tick would read the database while a test
        /// makes it anew. Hidden, not only stopped: a stopped banner runs again when its menu entry's page shows again.
        /// </summary>
        internal static void StopBanners()
        {
            AdvertisingManager.Instance.HideBarBanner();
            AdvertisingManager.Instance.HideFullscreenBanner();
        }

        /// <summary>A fresh copy of the CMS stand-in's data folder, for one test to change.</summary>
        internal static string CopyServiceData()
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "nortaren-service-" + Guid.NewGuid().ToString("N"));
            var source = Path.Combine(AppContext.BaseDirectory, "data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(dataDir, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return dataDir;
        }

        private class InlineDispatcher : IMvxMainThreadDispatcher
        {
            public bool RequestMainThreadAction(Action action)
            {
                action();
                return true;
            }
        }
    }
}
