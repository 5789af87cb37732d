/*
 * Bootstraps the MvvmCross Android app. The constructor points the shared localization at the view
 * strings. CreateApp prepares image caching, scheduled notifications and push checks before
 * building NortarenApp. FillTargetFactories adds the custom properties that layouts can bind to.
 * InitializeLastChance registers platform services and creates the objects that turn core service
 * events into dialogs, notifications and analytics hits.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Platform.Interface;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Views;
using Android.Util;
using Cirrious.MvvmCross.ViewModels;
using Android.Support.V4.Widget;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Droid.Bindings;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.Converters;
using Nortaren.Mobile.Droid.Services;
using Nortaren.Mobile.Droid.ImageCacher;
using Nortaren.Mobile.Core.SAL;
using Nortaren.Mobile.Droid.ServiceConsumers.Notifications;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using QuaroLin.Nortaren.DataManifest;
using Newtonsoft.Json;
using Nortaren.Localization;
using Nortaren.Mobile.Droid.Localization;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Binders;
using Android.OS;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Nortaren.Mobile.Droid.Plugins;
using Nortaren.Mobile.Droid.ServiceConsumers;
using Nortaren.ApplicationObjects;
using Nortaren.Helpers;
using Nortaren.Mobile.Droid.Views;

namespace Nortaren.Mobile.Droid
{
	public class Setup
		: MvxAndroidSetup
	{
		private string metadataPushAppId = null;

		public Setup (Context applicationContext)
			: base (applicationContext)
		{
			// Получаем строки локализации представлений
			LocalizationStrings.Instance.ViewsStrings = ViewLocalizationStrings.Instance;
			// Установка локализации для строк сборки
			LocalizationStrings.Instance.ViewsStrings.SetStringsLanguage (LocalizationStrings.Instance.Language);
		}

		protected override List<System.Type> ValueConverterHolders {
			get {				
				return new List<Type> () {
					typeof(Nortaren.Mobile.Droid.Converters.Converters)
				};
			}
		}

		private IMvxAndroidViewPresenter presenter;

		/// <summary>
		/// Registering the instance as IMvxViewPresenter lets AnalyticsTracker resolve it and cast
		/// it back to NortarenPresenter to reach FragmentContainer.
		/// </summary>
		protected override IMvxAndroidViewPresenter CreateViewPresenter ()
		{
			var nortarenPresenter = new NortarenPresenter ();
			Mvx.RegisterSingleton<IMvxViewPresenter> (nortarenPresenter);
			return nortarenPresenter;
		}

		protected override IList<Assembly> AndroidViewAssemblies {
			get {
				// Adding the support library assembly lets layout inflation resolve its view
				// types, such as DrawerLayout.
				var assemblies = base.AndroidViewAssemblies;
				assemblies.Add (typeof(DrawerLayout).Assembly);
				return assemblies;
			}
		}

		protected override IMvxApplication CreateApp ()
		{
			GlobalUrlCacher.Cacher = new ImageCacher.ImageCacher ();

			// The notification service receives the application context before its first Update,
			// which runs at every app start; OnBootReceiver repeats these two steps after a
			// reboot.
			NotificationManagerService.StaticContext = ApplicationContext;
			NotificationManagerService.Update ();

			// Device and manifest are only checked here, and push registration waits for
			// UpdateConferenceFinished.
			PushSharp.Client.PushClient.CheckDevice (ApplicationContext);
			PushSharp.Client.PushClient.CheckManifest (ApplicationContext);
			UpdateManager.UpdateConferenceFinished += UpdateManager_UpdateConferenceFinished;

			return new NortarenApp (CreateViewPresenter ());
		}

		void UpdateManager_UpdateConferenceFinished (object sender, Nortaren.Mobile.Core.BL.Managers.UpdateFinishedEventArgs e)
		{
			// Runs after every finished conference update, registering with the fixed sender ids
			// each time.
			PushSharp.Client.PushClient.Register (ApplicationContext, PushSharp.ClientSample.MonoForAndroid.PushHandlerBroadcastReceiver.SENDER_IDS);
		}

		protected override void FillTargetFactories (IMvxTargetBindingFactoryRegistry registry)
		{
			// The defaults are registered first, and each factory below maps a property name used
			// in layouts to a binding class for that view type.
			base.FillTargetFactories (registry);
			registry.RegisterFactory (new MvxCustomBindingFactory<View> ("Background", view => new BackgroundColorBinding (view)));
			registry.RegisterFactory (new MvxCustomBindingFactory<View> ("TextColor", view => new BackgroundColorBinding (view)));
			registry.RegisterFactory (new MvxCustomBindingFactory<TextView> ("TextColor", view => new TextColorSelectorBinding (view)));
			registry.RegisterFactory (new MvxCustomBindingFactory<TextView> ("TextColor", view => new TextColorBinding (view)));

			registry.RegisterFactory (new MvxCustomBindingFactory<View> ("SelectorColor", view => new ColorSelectorRelativeLayoutBinding (view)));
			registry.RegisterFactory (new MvxCustomBindingFactory<ImageView> ("FavoriteImage", view => new IsFavoriteImageViewBinding (view)));
			registry.RegisterFactory (new MvxCustomBindingFactory<View> ("ColorFilter", view => new ColorFilterBinding (view)));

			registry.RegisterFactory (new MvxCustomBindingFactory<View> ("ExactHeight", view => new ExactHeightViewBinding (view)));
		}		

		protected override void InitializeLastChance ()
		{
			Mvx.RegisterType<IExtendedMvxImageHelper<Bitmap, int>, ExtendedMvxDynamicImageHelper<Bitmap, int>> ();		
			Mvx.RegisterSingleton<IMvxLocalResourceImageLoader<int>> (() => new MvxLocalResourceImageLoader ());
			Mvx.RegisterSingleton<IMvxPictureChooserTask> (() => new CustomMvxPictureChooserTask ());
			Mvx.RegisterSingleton<IZXingScannerTask>(() => new ZXingScannerTask());
            Mvx.RegisterSingleton<ICacherListHelper>(() => new CacherListHelper()); 

			// These instances are not stored. Each resolves a core service through Mvx in its
			// constructor and subscribes to its events, so those services must already be
			// registered, and the subscriptions keep the objects alive.
			new AnalyticsTracker ();
			new MessageDisplayer (ApplicationContext);
			new ShareDisplayer (ApplicationContext);
			new LoadingStatusNotificator (ApplicationContext);
			new SchelduleNotificator ();

			base.InitializeLastChance ();
		}
	}
}
