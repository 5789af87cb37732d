/*
 * Builds the MvvmCross application. It registers the start object and the shared services in the
 * IoC container, and hooks authentication events so that messaging starts after login and the
 * service connection is closed after logout. Objects that serve two interfaces are created once
 * and registered under both. Reporters and sources therefore resolve to the same instance.
 */
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.ApplicationObjects;
using Nortaren.ViewModels.Catalog;
using Nortaren.ViewModels.Chat.Business.Logic;
using Nortaren.ViewModels.Chat.Clients;

namespace Nortaren
{
	public class NortarenApp : MvxApplication
	{
		public NortarenApp(IMvxViewPresenter presenter = null)
		{
			// Start navigation is set up first. It fills the core constants and registers
			// IMvxAppStart before any other service.
			InitializeStartNavigation();

			AdvertisingManager adv = AdvertisingManager.Instance;

			// Without a presenter argument, none is registered here. A later Resolve of
			// IMvxViewPresenter then depends on a registration made elsewhere.
			if (presenter != null)
			{
				Mvx.RegisterSingleton(() => presenter);
			}
			
			Mvx.RegisterSingleton<IAccessManager>(() => new AccessManager());
			// One instance backs both interfaces, so whatever is reported through IMessageReporter
			// is held by the same object that IMessageSource resolves to.
			var messageAppObject = new ErrorApplicationObject();
			Mvx.RegisterSingleton<IMessageReporter>(() => messageAppObject);
			Mvx.RegisterSingleton<IMessageSource>(() => messageAppObject);
			var shareAppObject = new ShareApplicationObject();
			Mvx.RegisterSingleton<IShareSource>(() => shareAppObject);
			Mvx.RegisterSingleton<IShareReporter>(() => shareAppObject);
			var internetActivityAppObject = new InternetActivityApplicationObject();
			Mvx.RegisterSingleton<IInternetActivityService>(() => internetActivityAppObject);
			Mvx.RegisterSingleton<IInternetActivityReporter>(() => internetActivityAppObject);
			var favManager = new FavoritesManager();
			// Registered as an instance rather than a factory. Both favorites interfaces resolve
			// to this one manager.
			Mvx.RegisterSingleton<IFavoritesManagerClient>(favManager);
			Mvx.RegisterSingleton<IFavoritesManager>(favManager);
			var indicatorManager = new IndicatorManager();
			Mvx.RegisterSingleton<IIndicatorManager>(indicatorManager);
			var analyticsTrackerAppObject = new AnalyticsTrackerApplicationObject();
			Mvx.RegisterSingleton<IAnalyticsTracker>(() => analyticsTrackerAppObject);
			Mvx.RegisterSingleton<IAnalyticsTrackerSource>(() => analyticsTrackerAppObject);

			// Users already signed in at construction start messaging here. Anyone else starts it
			// later through LoginCompleted.
			if (AuthenticationManager.IsUserAuthenticated)
			{
				InitMessaging();
			}

			AuthenticationManager.Instance.LoginCompleted += LoginCompleted;
			AuthenticationManager.Instance.LogoutCompleted += LogoutCompleted;
		}

		private static void InitAppointments()
		{
			var initCalendar = false;

			if (initCalendar)
			{
				AppointmentsManager.InitAppointmentsSync();
			}
		}

		private static void LoginCompleted(AuthenticationManager.AuthenticationEventArg obj)
		{
			// Messaging starts if either the event argument or the global flag reports
			// authentication.
			if (obj.IsAuthenticated || AuthenticationManager.IsUserAuthenticated)
			{
				InitMessaging();
				InitAppointments();
			}
		}

		private static void LogoutCompleted(AuthenticationManager.AuthenticationEventArg obj)
		{
			// The teardown runs on the thread pool, so the logout handler returns without waiting.
			// Any exception from DestroyConnection is swallowed inside the task.
			Task.Run(() =>
			{
				try
				{
					NortarenServiceClient.DestroyConnection();
				}
				catch
				{
				}
			});
		}

		private static void InitMessaging()
		{
			var initMessaging = true;

			if (initMessaging)
			{
				// Steps run in this order: message logic first, then the auto-reconnecting
				// connection, then the processing queue.
				MessagesLogic.Init();
				NortarenServiceClient.StartAutoreconnect();
				MessageProcessingQueueLogic.Init();
			}
		}


		private static void InitializeStartNavigation()
		{
			CoreConstants.AppInternalName = "APP-INTERNAL-NAME-PLACEHOLDER";
			CoreConstants.AppVersion = ApplicationConstants.AppVersion;

			// The same StartApplicationObject instance is returned whenever IMvxAppStart is
			// resolved.
			var startNavigationAppObject = new StartApplicationObject();
			Mvx.RegisterSingleton<IMvxAppStart>(startNavigationAppObject);
		}
	}
}
