/*
 * Lists a collection's files: tapping one either streams an MP4 to a video player or downloads the
 * file through Android's DownloadManager and opens it when done. Each file URL is tied to its
 * download id in SettingManager, stored both ways, so later passes can read that download's status
 * and local path. A broadcast receiver, registered in OnCreateView or OnStart and unregistered in
 * OnPause, raises the static DownloadCompleted event. FileDownloadCompleted handles that event to
 * mark the item loaded and open it. UpdateFilesLoadingStates rebuilds each item's loading text,
 * size and delete command whenever Files changes.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Link;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Files;
using Java.IO;
using Android.Runtime;
using Java.Net;
using Android.Net;

namespace Nortaren.Mobile.Droid.Views
{
	public class CollectionFilesListView : BaseView<CollectionFilesListViewModel>
	{
		/// <summary>
		/// Null means not registered; OnCreateView and OnStart check it so the receiver is
		/// registered only once, and OnPause checks it before unregistering.
		/// </summary>
		private DownloadManagerBroadcastReciever broadcastReciever;	

		#region implemented abstract members of BaseView

		public override Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, null, savedInstanceState);

			if (broadcastReciever == null)
			{
				broadcastReciever = new DownloadManagerBroadcastReciever();
				this.activity.RegisterReceiver (broadcastReciever, new IntentFilter (DownloadManager.ActionDownloadComplete));
			}

			SetHeaderContent (Resource.Layout.PageHeaderView);

			var view = this.BindingInflate(Resource.Layout.CollectionFilesListView, null);
			MvxListView listView = view.FindViewById<MvxListView>(Resource.Id.viewList);
			// A tap on a row follows one of three paths: an MP4 link opens straight in a video
			// player, a finished download whose file is still on disk opens locally, and anything
			// else starts a new download.
			listView.ItemClick = new MvxCommand<FileListItemViewModel>(item => 
			{
				if (item.Type == LinkType.FileMp4)
				{
					var webIntent = new Intent (Intent.ActionView);
					webIntent.SetDataAndType (Android.Net.Uri.Parse(item.Url), "video/*");
					this.activity.StartActivity (webIntent);

					return;
				}

				// The code treats 0 as no download recorded for this URL.
				var downloadId = SettingManager.GetSetting<long> (item.Url);
				var downloadManager = this.activity.GetSystemService ("download") as DownloadManager;

				if (downloadId != 0)
				{
					var fileArgs = DownloadManagerBroadcastReciever.GetDownloadedEventArgs(this.activity, downloadId);
					if (fileArgs != null)
					{
						var file = new Java.IO.File(URI.Create(fileArgs.LocalFilePath));

						if (file.Exists ())
						{
							// Length is in bytes, so dividing by 1048576 (1024 × 1024) gives
							// megabytes: 5242880 bytes shows as 5.0.
							item.FileSize = file.Length() / 1048576.0;
							this.OpenFile(fileArgs);
							return;
						}
					}

					// A recorded download whose record can't be read or whose file is gone is
					// removed from DownloadManager before a new one is queued.
					downloadManager.Remove (downloadId);
				}

				DownloadManager.Request request = new DownloadManager.Request (Android.Net.Uri.Parse (item.Url));

				// The saved file is named after the URL's last path segment, so a URL ending in
				// /docs/a.pdf is saved as a.pdf in the public Downloads folder.
				var fileName = System.IO.Path.GetFileName (item.Url);
				request.SetDestinationInExternalPublicDir (Android.OS.Environment.DirectoryDownloads, fileName);

				downloadId = downloadManager.Enqueue (request);
				Android.Widget.Toast.MakeText (this.activity, LocalizationStrings.Instance.FileLoadStartedText, ToastLength.Short).Show ();

				item.LoadingState = LocalizationStrings.Instance.FileLoadingText;
				item.RaisePropertyChanged ("LoadingState");

				// The mapping is stored both ways: URL to id, and id (as text) to URL.
				SettingManager.SetSetting (item.Url, downloadId);
				SettingManager.SetSetting (downloadId.ToString (), item.Url);


				// Removing before adding keeps at most one subscription of this handler, so
				// repeated taps don't open a finished file several times.
				DownloadManagerBroadcastReciever.DownloadCompleted -= FileDownloadCompleted;
				DownloadManagerBroadcastReciever.DownloadCompleted += FileDownloadCompleted;
			});

			ViewModel.PropertyChanged -= ViewModelPropertyChanged;
			ViewModel.PropertyChanged += ViewModelPropertyChanged;

			return view;
		}

		#endregion

		#region Methods

		private void ViewModelPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Files")
			{
				this.UpdateFilesLoadingStates();
			}
		}

		/// <summary>
		/// Only successful downloads are opened, with the MIME type taken from the download record.
		/// QueryIntentActivities checks that some app can handle the intent, because StartActivity
		/// with no match throws; otherwise the user sees a message instead.
		/// </summary>
		private void OpenFile(DownloadedEventArgs fileArgs)
		{
			if (fileArgs.Status != DownloadStatus.Successful)
			{
				return;
			}

			var webIntent = new Intent (Intent.ActionView);
			webIntent.SetDataAndType (Android.Net.Uri.Parse (fileArgs.LocalFilePath), fileArgs.FileType);
			webIntent.SetFlags (ActivityFlags.NoHistory);

			var list = this.activity.PackageManager.QueryIntentActivities (webIntent, PackageInfoFlags.MatchDefaultOnly);
			if (list.Count > 0)
			{
				this.activity.StartActivity (webIntent);
			}
			else
			{
				this.ViewModel.ShowMessage (LocalizationStrings.Instance.FileOpenFailedText);
			}
		}

		/// <summary>
		/// The handler unsubscribes at once, so it handles one completion per tap. It finds the
		/// item by the event's FileUrl and ignores completions for URLs not in the list. Statuses
		/// other than Successful and Running only re-raise LoadingState.
		/// </summary>
		private void FileDownloadCompleted (object sender, DownloadedEventArgs e)
		{
			DownloadManagerBroadcastReciever.DownloadCompleted -= FileDownloadCompleted;

			var item = this.ViewModel.Files.FirstOrDefault (x => x.Url == e.FileUrl);
			if (item == null)
				return;

			switch (e.Status)
			{
			case DownloadStatus.Successful:
				var file = new Java.IO.File(URI.Create(e.LocalFilePath));
				if (file.Exists ())
				{
					item.FileSize = file.Length() / 1048576.0;
				}

				item.LoadingState = LocalizationStrings.Instance.FileLoadedText;
				// The command captures this download's File. Running it deletes the file, resets
				// the size to 0 and removes the command, so the row shows as not downloaded.
				item.DeleteCommand = new Cirrious.MvvmCross.ViewModels.MvxCommand (() =>
					{
						item.FileSize = 0.0;

						file.Delete ();

						item.DeleteCommand = null;
						item.LoadingState = "";
						item.RaisePropertyChanged ("LoadingState");
						item.RaisePropertyChanged ("IsDeleting");
					});

				this.UpdateFilesLoadingStates();

				DownloadManagerBroadcastReciever.DownloadCompleted -= FileDownloadCompleted;
				this.OpenFile(e);
				break;
			case DownloadStatus.Running:
				item.LoadingState = LocalizationStrings.Instance.FileLoadingText;
				break;
			}

			item.RaisePropertyChanged ("LoadingState");
		}

		/// <summary>
		/// The field is set back to null so OnStart registers a fresh receiver. Removing the
		/// completion handler stops it from acting while the view is paused.
		/// </summary>
		public override void OnPause ()
		{
			base.OnPause ();

			if (this.broadcastReciever != null)
			{
				this.activity.UnregisterReceiver (broadcastReciever);
			}

			broadcastReciever = null;
			DownloadManagerBroadcastReciever.DownloadCompleted -= this.FileDownloadCompleted;
		}
		public override void OnStart()
		{
			if (broadcastReciever == null)
			{
				broadcastReciever = new DownloadManagerBroadcastReciever();
				this.activity.RegisterReceiver (broadcastReciever, new IntentFilter (DownloadManager.ActionDownloadComplete));
			}
			base.OnStart ();
			this.ViewModel.UpdateData();
		}

		/// <summary>
		/// Handles only files with a recorded download id. If the download succeeded and its file
		/// exists, the item gets its size, the loaded text and a delete command. If it is running,
		/// pending or paused, the item shows the loading text. In every other case, including an
		/// unreadable record, a missing file or a failed download, the download is removed from
		/// DownloadManager.
		/// </summary>
		private void UpdateFilesLoadingStates()
		{
			var downloadManager = this.activity.GetSystemService ("download") as DownloadManager;

			foreach (var file in this.ViewModel.Files)
			{
				var downloadId = SettingManager.GetSetting<long> (file.Url);

				if (downloadId != 0)
				{
					var fileArgs = DownloadManagerBroadcastReciever.GetDownloadedEventArgs(this.activity, downloadId);
					if (fileArgs != null)
					{						
							Action action = null;

							var fileManager = new Java.IO.File(URI.Create(fileArgs.LocalFilePath));
							if (fileManager.Exists () && fileArgs.Status == DownloadStatus.Successful)
							{
								file.FileSize = fileManager.Length() / 1048576.0;
								file.LoadingState = LocalizationStrings.Instance.FileLoadedText;
									action = () => 
									{
										file.FileSize = 0.0;
										file.LoadingState = "";
										file.RaisePropertyChanged ("LoadingState");

										var f = new Java.IO.File(URI.Create(fileArgs.LocalFilePath));
										f.Delete();

										file.DeleteCommand = null;
										file.IsDeleting = false;
									};

								file.DeleteCommand = new Cirrious.MvvmCross.ViewModels.MvxCommand(action);

								file.RaisePropertyChanged ("LoadingState");
								continue;
							}
							else if (fileArgs.Status == DownloadStatus.Running || fileArgs.Status == DownloadStatus.Pending || fileArgs.Status == DownloadStatus.Paused)
							{
								file.LoadingState = LocalizationStrings.Instance.FileLoadingText;

								file.RaisePropertyChanged ("LoadingState");
								continue;
							}
						}

					downloadManager.Remove (downloadId);
					}
				}
		}
		#endregion
	}
}
