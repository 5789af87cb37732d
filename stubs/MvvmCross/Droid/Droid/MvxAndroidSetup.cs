// Stand-in for MvvmCross 3 (Droid side): MvxAndroidSetup, the app's start sequence, and the once-per-process runner
// that finds the app's Setup (a subclass with a (Context) constructor) and runs it. Order: platform services
// (main-thread dispatcher, top activity, activity results) -> plugin bootstrap actions of the app assembly -> CreateApp -> views
// container, view-model loader, presenter and view dispatcher -> bindings (converters, FillTargetFactories,
// Android view assemblies) -> InitializeLastChance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Droid;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Platform
{
	public abstract class MvxAndroidSetup
	{
		protected MvxAndroidSetup(Context applicationContext)
		{
			ApplicationContext = applicationContext;
		}

		protected Context ApplicationContext { get; private set; }

		// The assembly holding the app's views, converters and bootstrap actions: the Setup subclass's own.
		protected virtual Assembly ExecutableAssembly
		{
			get { return GetType().Assembly; }
		}

		public virtual void Initialize()
		{
			var topActivity = new MvxAndroidCurrentTopActivity();
			Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(topActivity);
			Mvx.RegisterSingleton(topActivity);
			var mainThreadDispatcher = new MvxAndroidMainThreadDispatcher();
			Mvx.RegisterSingleton<Cirrious.CrossCore.Core.IMvxMainThreadDispatcher>(mainThreadDispatcher);
			var resultSink = new MvxIntentResultSink();
			Mvx.RegisterSingleton<IMvxIntentResultSink>(resultSink);
			Mvx.RegisterSingleton<IMvxIntentResultSource>(resultSink);

			foreach (var type in ExecutableAssembly.GetTypes().Where(t => !t.IsAbstract && typeof(IMvxBootstrapAction).IsAssignableFrom(t)))
				((IMvxBootstrapAction)Activator.CreateInstance(type)).Run();

			Mvx.RegisterSingleton(CreateApp());

			var viewsContainer = new MvxViewsContainer();
			viewsContainer.AddAll(ExecutableAssembly);
			Mvx.RegisterSingleton<IMvxViewsContainer>(viewsContainer);
			Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
			var presenter = CreateViewPresenter();
			Mvx.RegisterSingleton<IMvxViewPresenter>(presenter);
			Mvx.RegisterSingleton(presenter);
			Mvx.RegisterSingleton<IMvxViewDispatcher>(new MvxViewDispatcher(mainThreadDispatcher));

			new MvxAndroidBindingBuilder().DoRegistration(ValueConverterHolders, AndroidViewAssemblies, FillTargetFactories);

			InitializeLastChance();
		}

		protected abstract IMvxApplication CreateApp();

		protected virtual IMvxAndroidViewPresenter CreateViewPresenter()
		{
			return new MvxAndroidViewPresenter();
		}

		protected virtual List<Type> ValueConverterHolders
		{
			get { return new List<Type>(); }
		}

		// Where layout tags are looked up: the device's widgets, the binding views and the app's own views.
		protected virtual IList<Assembly> AndroidViewAssemblies
		{
			get { return new List<Assembly> { typeof(Android.Views.View).Assembly, typeof(MvxAndroidBindingBuilder).Assembly, ExecutableAssembly }; }
		}

		protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
		{
			MvxAndroidBindingBuilder.FillDefaultTargetFactories(registry);
		}

		protected virtual void InitializeLastChance()
		{
		}
	}

	// Runs the app's Setup once per process; later callers wait for the first run to finish.
	public static class MvxAndroidSetupSingleton
	{
		private static readonly object Sync = new object();
		private static bool initialized;

		public static bool IsInitialized
		{
			get { lock (Sync) return initialized; }
		}

		public static void EnsureInitialized(Context context, Assembly appAssembly)
		{
			lock (Sync)
			{
				if (initialized)
					return;
				var setupType = FindSetupType(appAssembly);
				var setup = (MvxAndroidSetup)Activator.CreateInstance(setupType, context.ApplicationContext ?? context);
				setup.Initialize();
				initialized = true;
			}
		}

		private static Type FindSetupType(Assembly appAssembly)
		{
			var assemblies = new[] { appAssembly }.Concat(System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(MvxAndroidSetup).Assembly).Assemblies.ToArray().Where(a => a != appAssembly && !a.IsDynamic));
			foreach (var assembly in assemblies)
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException exception)
				{
					types = exception.Types.Where(t => t != null).ToArray();
				}
				var found = types.FirstOrDefault(t => !t.IsAbstract && typeof(MvxAndroidSetup).IsAssignableFrom(t) && t.GetConstructor(new[] { typeof(Context) }) != null);
				if (found != null)
					return found;
			}
			throw new MvxException("No Setup (a subclass of MvxAndroidSetup with a (Context) constructor) was found");
		}
	}
}
