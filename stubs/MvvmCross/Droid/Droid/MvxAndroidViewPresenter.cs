// Stand-in for MvvmCross 3 (Droid side): the presenter that shows a view model by starting the activity the views
// container names for it, with the request carried in the Intent; Close finishes the activity showing the view model.
// MvxAndroidViewModelRequest writes a request into an Intent and reads it back.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Views
{
	public interface IMvxAndroidViewPresenter : IMvxViewPresenter
	{
	}

	public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
	{
		protected Activity Activity
		{
			get
			{
				IMvxAndroidCurrentTopActivity top;
				return Mvx.TryResolve(out top) ? top.Activity : null;
			}
		}

		public virtual void Show(MvxViewModelRequest request)
		{
			var viewType = Mvx.Resolve<IMvxViewsContainer>().GetViewType(request.ViewModelType);
			var activity = Activity;
			var intent = new Intent(activity ?? Application.Context, viewType);
			MvxAndroidViewModelRequest.Write(intent, request);
			if (activity == null)
				intent.AddFlags(ActivityFlags.NewTask);
			(activity ?? Application.Context).StartActivity(intent);
		}

		public virtual void Close(IMvxViewModel viewModel)
		{
			var activity = Activity;
			var view = activity as IMvxView;
			if (view == null || view.ViewModel != viewModel)
			{
				Cirrious.CrossCore.Platform.MvxTrace.Error("Close: the top activity does not show {0}", viewModel == null ? "null" : viewModel.GetType().Name);
				return;
			}
			activity.Finish();
		}
	}

	public static class MvxAndroidViewModelRequest
	{
		private const string Key = "MvxLaunchData";

		public static void Write(Intent intent, MvxViewModelRequest request)
		{
			var bundle = new Bundle();
			bundle.PutString("ViewModelType", request.ViewModelType.AssemblyQualifiedName);
			bundle.PutBundle("ParameterValues", ToBundle(request.ParameterValues));
			if (request.PresentationValues != null)
				bundle.PutBundle("PresentationValues", ToBundle(request.PresentationValues));
			intent.PutExtra(Key, bundle);
		}

		// The request an Intent carries, or null.
		public static MvxViewModelRequest Read(Intent intent)
		{
			var bundle = intent == null ? null : intent.GetBundleExtra(Key);
			if (bundle == null)
				return null;
			var type = Type.GetType(bundle.GetString("ViewModelType"), true);
			var presentation = bundle.GetBundle("PresentationValues");
			return new MvxViewModelRequest(type, new MvxBundle(FromBundle(bundle.GetBundle("ParameterValues"))),
				presentation == null ? null : new MvxBundle(FromBundle(presentation)), null);
		}

		private static Bundle ToBundle(IDictionary<string, string> values)
		{
			var bundle = new Bundle();
			foreach (var pair in values)
				bundle.PutString(pair.Key, pair.Value);
			return bundle;
		}

		private static IDictionary<string, string> FromBundle(Bundle bundle)
		{
			var values = new Dictionary<string, string>();
			if (bundle != null)
				foreach (var key in bundle.KeySet())
					values[key] = bundle.GetString(key);
			return values;
		}
	}
}
