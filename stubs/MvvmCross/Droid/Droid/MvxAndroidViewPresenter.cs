// Stand-in for MvvmCross 3 (Droid side): the presenter that shows a view model by starting the activity the views
// container names for it, with the request carried in the Intent; Close finishes the activity showing the view model.
// MvxAndroidViewModelRequest writes a request into an Intent and reads it back.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Newtonsoft.Json;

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

	// The request travels as one JSON string extra.
	public static class MvxAndroidViewModelRequest
	{
		private const string Key = "MvxLaunchData";

		private class Data
		{
			public string ViewModelType;
			public IDictionary<string, string> ParameterValues;
			public IDictionary<string, string> PresentationValues;
		}

		public static void Write(Intent intent, MvxViewModelRequest request)
		{
			intent.PutExtra(Key, JsonConvert.SerializeObject(new Data
			{
				ViewModelType = request.ViewModelType.AssemblyQualifiedName,
				ParameterValues = request.ParameterValues,
				PresentationValues = request.PresentationValues
			}));
		}

		// The request an Intent carries, or null.
		public static MvxViewModelRequest Read(Intent intent)
		{
			var text = intent == null ? null : intent.GetStringExtra(Key);
			if (text == null)
				return null;
			var data = JsonConvert.DeserializeObject<Data>(text);
			return new MvxViewModelRequest(Type.GetType(data.ViewModelType, true), new MvxBundle(data.ParameterValues),
				data.PresentationValues == null ? null : new MvxBundle(data.PresentationValues), null);
		}
	}
}
