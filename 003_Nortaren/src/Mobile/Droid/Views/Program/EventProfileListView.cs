/*
 * Event profile screen with two tabs, the grouped event details list and a questions list,
 * switched by a tab selector in the header. The details list is rebuilt into experts, events and
 * files sections whenever the view model raises EventsGroupedCollection. Tapping a file row hands
 * it to its own command, opens it as video, reopens an existing download or queues a new one with
 * the Android DownloadManager. Settings store URL-to-id and id-to-URL pairs so
 * UpdateFilesLoadingStates and FileDownloadCompleted can show each file as loading, loaded or
 * deletable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Link;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Files;
using Nortaren.ViewModels.Program.EventProfile;
using System.IO;
using Java.IO;
using Java.Net;
using Android.Content.PM;

namespace Nortaren.Mobile.Droid.Views.Program
{
    public class EventProfileListView : BaseView<EventProfilePageViewModel>
    {
        private View questionView;
        /// <summary>
        /// Grouped list of experts, events and files; hidden while the questions tab is shown.
        /// </summary>
        private BindableGroupListView eventView;
        private View headerText;
        private GroupTypeSelector tabsSelector;
        /// <summary>
        /// Tab to show, 0 for the event list and 1 for questions; the field outlives the view and
        /// is reapplied at the end of OnCreateView.
        /// </summary>
        private int currentTabId;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);
            SetHeaderContent(Resource.Layout.event_profile_header);

            var view = this.BindingInflate(Resource.Layout.event_profile_view, null);
            tabsSelector = headerView.FindViewById<GroupTypeSelector>(Resource.Id.eventProfileTabsSelector);
            headerText = headerView.FindViewById<View>(Resource.Id.eventProfileHeaderTextLayout);
            // TabSelectionChanged shows the event list for id 0 and the questions list for any
            // positive id, matching the order of these two titles.
            tabsSelector.Items = new List<string> {
                LocalizationStrings.Instance.EventProfilePageViewModelTitle,
                LocalizationStrings.Instance.EventProfilePageQuestionsViewModelTitle
            };
            tabsSelector.SelectionChanged += TabSelectionChanged;
            questionView = view.FindViewById<View>(Resource.Id.questionsListView);
            eventView = view.FindViewById<BindableGroupListView>(Resource.Id.eventProfileListView);
            // Rows that are not FileListItemViewModel are ignored by this click handler.
            eventView.ItemClick = new MvxCommand<object>(obj =>
                {
                    var item = obj as FileListItemViewModel;
                    if (item == null)
                    {
                        return;
                    }
                    // Web, phone, email and other-file links skip the download logic and go to the
                    // item's TapCommand.
                    if (item.Type == LinkType.WebSite || item.Type == LinkType.Phone || item.Type == LinkType.Email
                    || item.Type == LinkType.FileOther)
                    {
                        item.TapCommand.Execute();

                        return;
                    }

                    if (item.Type == LinkType.FileMp4)
                    {
                        var mediaIntent = new Intent(Intent.ActionView);
                        mediaIntent.SetDataAndType(Android.Net.Uri.Parse(item.Url), "video/*");
                        activity.StartActivity(mediaIntent);
                        return;
                    }
                    
                    // A stored id of 0 is treated as no earlier download for this URL.
                    long downloadId = SettingManager.GetSetting<long>(item.Url);

                    var downloadManager = activity.GetSystemService(Context.DownloadService) as DownloadManager;
                    if(downloadId!=0)
                    {
                        var eventArgs = DownloadManagerBroadcastReciever.GetDownloadedEventArgs(activity, downloadId);
                        if (eventArgs != null)
                        {
                            // LocalFilePath is a URI string, so it is parsed as a URI before
                            // building the File.
                            var localFile  = new Java.IO.File(Java.Net.URI.Create(eventArgs.LocalFilePath));
                            if (localFile.Exists())
                            {
                                // Bytes to megabytes: 3,145,728 / 1,048,576 gives 3.0.
                                item.FileSize = localFile.Length()/1048576.0; // В MB
                                // If the file exists but the download is not yet Successful,
                                // OpenFile returns without opening and no new download is started.
                                OpenFile(eventArgs);
                                return;
                            }
                        }
                        
                        // Reached when the status could not be read or the file is gone; the old
                        // entry is removed from DownloadManager before a new request.
                        downloadManager.Remove(downloadId);
                    }

                    var request = new DownloadManager.Request(Android.Net.Uri.Parse(item.Url));
                    // The last URL segment becomes the file name, so a URL ending in
                    // /docs/agenda.pdf is saved as agenda.pdf in the public Downloads folder.
                    var fileName = System.IO.Path.GetFileName(item.Url);
                    request.SetDestinationInExternalPublicDir(Android.OS.Environment.DirectoryDownloads, fileName);
                    downloadId = downloadManager.Enqueue(request);

                    Toast.MakeText(activity, LocalizationStrings.Instance.FileLoadStartedText, ToastLength.Short).Show();

                    item.LoadingState = LocalizationStrings.Instance.FileLoadingText;
                    item.RaisePropertyChanged("LoadingState");
                    // URL-to-id serves later clicks and UpdateFilesLoadingStates; id-to-URL lets a
                    // finished download id be traced back to its file.
                    SettingManager.SetSetting(item.Url, downloadId);
                    SettingManager.SetSetting(downloadId.ToString(), item.Url);
                    // Removing before adding keeps one subscription to the static
                    // DownloadCompleted event however many files are queued.
                    DownloadManagerBroadcastReciever.DownloadCompleted -= FileDownloadCompleted;
                    DownloadManagerBroadcastReciever.DownloadCompleted += FileDownloadCompleted;
                });
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
            // The command only records tab 1; the switch itself is applied where OnCreateView
            // compares currentTabId with the selector.
            ViewModel.ShowQuestionViewCommand = new MvxCommand(() => 
            {
                currentTabId = 1;
            });
            // The handler is called directly so the two lists' visibility and the question refresh
            // follow the remembered tab.
            if (tabsSelector.CheckedId != currentTabId)
            {
                tabsSelector.CheckedId = currentTabId;
                TabSelectionChanged(this, new Nortaren.ViewModels.TabChangeEventArgs(currentTabId));
            }
            return view;
        }

        /// <summary>
        /// Property names are compared as literal strings, so renaming one of these view-model
        /// properties stops this screen from reacting to it.
        /// </summary>
        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Files")
            {
                // The file list changed, so each file's state is recomputed from its stored
                // download id.
                UpdateFilesLoadingStates ();
            }
            if (e.PropertyName == "EventsGroupedCollection")
            {
                // The whole section list is replaced in fixed order, experts, the flattened event
                // groups, then files, each with its own header and item layout.
                eventView.Sections = new List<BindableGroupListViewSection> {
                    new BindableGroupListViewSection { Header = ViewModel.ExpertsListSubheader, HeaderTemplateResource = Resource.Layout.ListSubtitleItem, Items = ViewModel.ExpertsCollection.Items, ItemTemplateResource = Resource.Layout.ExpertItem },
                    new BindableGroupListViewSection { Header = ViewModel.EventsListSubheader, HeaderTemplateResource = Resource.Layout.ListSubtitleItem, Items = ViewModel.EventsGroupedCollection.GroupedEvents.GropedItems.SelectMany(o => o.GetItems()), ItemTemplateResource = Resource.Layout.EventItem },
                    new BindableGroupListViewSection { Header = new ListSubtitleViewModel(ViewModel.FilesCollectionTitle), HeaderTemplateResource = Resource.Layout.ListSubtitleItem, Items = ViewModel.Files.Items, ItemTemplateResource = Resource.Layout.FileItem }
                };
            }
            if (e.PropertyName == "IsQuestionsAwailible")
            {
                if (tabsSelector != null)
                {
                    tabsSelector.Visibility = ViewModel.IsQuestionsAwailible ? ViewStates.Visible : ViewStates.Gone;
                }
                // Questions are refreshed whenever availability changes, whether it turned on or
                // off.
                ViewModel.RefreshQuestionsCommand.Execute(null);
            }
        }
        /// <summary>
        /// Negative ids are ignored; id 0 shows the event list, any other id refreshes and shows
        /// the questions, and currentTabId records the choice.
        /// </summary>
        private void TabSelectionChanged(object sender, Nortaren.ViewModels.TabChangeEventArgs tabChangeEventArgs)
        {
            if (tabChangeEventArgs.TabId < 0)
            {
                return;
            }
            if (tabChangeEventArgs.TabId == 0)
            {
                questionView.Visibility = ViewStates.Gone;
                eventView.Visibility = ViewStates.Visible;
                currentTabId = 0;
                return;
            }
            currentTabId = 1;
            ViewModel.RefreshQuestionsCommand.Execute(null);
            questionView.Visibility = ViewStates.Visible;
            eventView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Opens a finished download with whatever app handles its MIME type; NoHistory keeps that
        /// viewer out of the back stack, and if StartActivity throws, for example when no app can
        /// handle the type, a localized message is shown instead.
        /// </summary>
        private void OpenFile(DownloadedEventArgs fileArgs )
        {
            // Downloads that did not succeed are not opened and nothing is reported.
            if(fileArgs.Status != Android.App.DownloadStatus.Successful)
            {
                return;
            }

            var openFileIntent = new Intent (Android.Content.Intent.ActionView);
            openFileIntent.SetDataAndType(Android.Net.Uri.Parse(fileArgs.LocalFilePath), fileArgs.FileType);
            openFileIntent.SetFlags (ActivityFlags.NoHistory);
            try
            {
                activity.StartActivity(openFileIntent);
            }
            catch(Exception)
            {
                ViewModel.ShowMessage(LocalizationStrings.Instance.FileOpenFailedText);
            }
        }

        void FileDownloadCompleted(object sender, DownloadedEventArgs e)
        {
            // The event is matched to a file row by URL; downloads whose URL is not in the current
            // file list are ignored.
            var item = ViewModel.Files.Items.FirstOrDefault(x => x.Url == e.FileUrl);
            if (item == null)
            {
                return;
            }

            // Only Running and Successful change the item; for other statuses it keeps its state,
            // though LoadingState is still raised below.
            switch (e.Status)
            {
                case Android.App.DownloadStatus.Running:
                    item.LoadingState = LocalizationStrings.Instance.FileLoadingText;
                break;
                case Android.App.DownloadStatus.Successful:
                    var localFile  = new Java.IO.File(Java.Net.URI.Create(e.LocalFilePath));
                    if (localFile.Exists())
                    {
                        item.FileSize = localFile.Length()/1048576.0; // В MB
                    }
                    item.LoadingState = LocalizationStrings.Instance.FileLoadedText;
                    // After a success the view stops listening; the click handler subscribes again
                    // for each new download.
                    DownloadManagerBroadcastReciever.DownloadCompleted -= FileDownloadCompleted;
                    // Delete resets the size and state, deletes the local file and clears the
                    // command so the row no longer offers deletion.
                    item.DeleteCommand = new MvxCommand(() =>
                    {
                        item.FileSize = 0.0;
                        localFile.Delete();
                        item.DeleteCommand = null;
                        item.LoadingState = "";
                        item.RaisePropertyChanged("LoadingState");
                        item.RaisePropertyChanged("IsDeleting");
                    });
                    // All files are rechecked before the one that just finished is opened.
                    UpdateFilesLoadingStates();
                    OpenFile(e);
                break;
            }
            item.RaisePropertyChanged("LoadingState");
        }

        public override void OnPause ()
        {
            base.OnPause ();

            // While paused the view no longer receives download events; states are recomputed when
            // Files changes.
            DownloadManagerBroadcastReciever.DownloadCompleted -= FileDownloadCompleted;
        }

        /// <summary>
        /// Data and questions are reloaded on every start, then exactly one of the header text and
        /// the tab selector is made visible, based on IsQuestionsAwailible.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
            ViewModel.RefreshQuestionsCommand.Execute(null);
            headerText.Visibility = ViewModel.IsQuestionsAwailible ? ViewStates.Gone : ViewStates.Visible;
            tabsSelector.Visibility = ViewModel.IsQuestionsAwailible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// For each file with a stored download id it asks for the download's status: an existing,
        /// successful file is marked loaded with its size and a delete command; a pending, running
        /// or paused one is marked loading; anything else is removed from DownloadManager.
        /// </summary>
        void UpdateFilesLoadingStates ()
        {
            var downloadManager = activity.GetSystemService(Context.DownloadService) as DownloadManager;

            foreach (var file in ViewModel.Files.Items)
            {
                var downloadId = SettingManager.GetSetting<long>(file.Url);

                if (downloadId != 0)
                {
                    var eventArgs = DownloadManagerBroadcastReciever.GetDownloadedEventArgs(activity, downloadId);
                    if (eventArgs != null)
                    {
                        var localFile  = new Java.IO.File(Java.Net.URI.Create(eventArgs.LocalFilePath));
                        if (localFile.Exists() && eventArgs.Status == Android.App.DownloadStatus.Successful)
                        {
                            file.FileSize = localFile.Length()/1048576.0; // В MB
                            file.LoadingState = LocalizationStrings.Instance.FileLoadedText;
                            // Unlike the delete command in FileDownloadCompleted, this one also
                            // resets IsDeleting.
                            file.DeleteCommand = new MvxCommand(() =>
                                {
                                    file.FileSize = 0.0;
                                    file.LoadingState = "";
                                    file.RaisePropertyChanged("LoadingState");
                                    localFile.Delete();
                                    file.DeleteCommand = null;
                                    file.IsDeleting = false;
                                });
                            file.RaisePropertyChanged("LoadingState");
                            continue;
                        }
                        if (eventArgs.Status == Android.App.DownloadStatus.Running || eventArgs.Status == Android.App.DownloadStatus.Pending || eventArgs.Status == Android.App.DownloadStatus.Paused)
                        {
                            file.LoadingState = LocalizationStrings.Instance.FileLoadingText;
                            file.RaisePropertyChanged("LoadingState");
                            continue;
                        }
                    }

                    // Reached for failed downloads, successful ones whose file is missing, or when
                    // no status was returned.
                    downloadManager.Remove(downloadId);
                }

            }
        }
    }
}
