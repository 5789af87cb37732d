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
			InitializeStartNavigation();

			AdvertisingManager adv = AdvertisingManager.Instance;

			if (presenter != null)
			{
				Mvx.RegisterSingleton(() => presenter);
			}
			
			Mvx.RegisterSingleton<IAccessManager>(() => new AccessManager());
			var messageAppObject = new ErrorApplicationObject();
			Mvx.RegisterSingleton<IMessageReporter>(() => (IMessageReporter)messageAppObject);
			Mvx.RegisterSingleton<IMessageSource>(() => (IMessageSource)messageAppObject);
			var shareAppObject = new ShareApplicationObject();
			Mvx.RegisterSingleton<IShareSource>(() => (IShareSource)shareAppObject);
			Mvx.RegisterSingleton<IShareReporter>(() => (IShareReporter)shareAppObject);
			var iaAppObject = new InternetActivityApplicationObject();
			Mvx.RegisterSingleton<IInternetActivityService>(() => (IInternetActivityService)iaAppObject);
			Mvx.RegisterSingleton<IInternetActivityReporter>(() => (IInternetActivityReporter)iaAppObject);
			var favManager = new FavoritesManager();
			Mvx.RegisterSingleton<IFavoritesManagerClient>(favManager);
			Mvx.RegisterSingleton<IFavoritesManager>(favManager);
			var indicatorManager = new IndicatorManager();
			Mvx.RegisterSingleton<IIndicatorManager>(indicatorManager);
			var attObject = new AnalyticsTrackerApplicationObject();
			Mvx.RegisterSingleton<IAnalyticsTracker>(() => (IAnalyticsTracker)attObject);
			Mvx.RegisterSingleton<IAnalyticsTrackerSource>(() => (IAnalyticsTrackerSource)attObject);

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
			if (obj.IsAuthenticated || AuthenticationManager.IsUserAuthenticated)
			{
				InitMessaging();
				InitAppointments();
			}
		}

		private static void LogoutCompleted(AuthenticationManager.AuthenticationEventArg obj)
		{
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
				MessagesLogic.Init();
				NortarenServiceClient.StartAutoreconnect();
				MessageProcessingQueueLogic.Init();
			}
		}


		private static void InitializeStartNavigation()
		{
			CoreConstants.AppInternalName = "APP-INTERNAL-NAME-PLACEHOLDER";
			CoreConstants.AppVersion = 1.0;

			var startNavigationAppObject = new StartApplicationObject();
			Mvx.RegisterSingleton<IMvxAppStart>(startNavigationAppObject);
		}
	}
}
