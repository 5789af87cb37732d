/*
 * Lists the available conferences and switches the app to the one the user picks. UpdateData
 * rebuilds one item view model per conference from EntitiesManager. Items can queue themselves
 * through RequestRefreshing, and a later RefreshIfNeed call refreshes the queued items in one
 * batch. NavigateConference either opens a fully updated conference straight into its menu or
 * sends the user to the loading page to finish the update first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Nortaren.Mobile.Core.BL.Managers;
using Android.Graphics;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;
using Cirrious.CrossCore;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.ViewModels.Menu;
namespace Nortaren.ViewModels.Conferences
{
    public class ConferenceListViewModel : BasePageViewModel
    {
        public List<ConferenceListItemViewModel> ConferenceList { get; private set; }

        public override string Title { get { return LocalizationStrings.ConferenceListViewModelTitle; } }

        /// <summary>
        /// True only when the current conference name is an empty string; a null name gives false,
        /// and so does any non-empty name.
        /// </summary>
        public bool IsVisibilityMessageAbouteDeleteCurrentConference
        {
            get
            {
                return (SettingManager.CurrentConferenceInternalName != null && string.IsNullOrEmpty(SettingManager.CurrentConferenceInternalName)) ? true : false;
            }
        }

        /// <summary>
        /// A copy of the accent color with alpha set to 78 of 255, about 31% opacity.
        /// </summary>
        public Color BadgeConferenceAccentColor
        {
            get
            {
                var color = ConferenceAccentColor;
                color.A = 78;
                return color;
            }
        }

        public bool MenuVisibilityButton { get { return !string.IsNullOrEmpty(SettingManager.CurrentConferenceInternalName); } }

        /// <summary>
        /// Items waiting for a refresh, shared between RequestRefreshing and RefreshIfNeed; adding
        /// and removing happen under a lock on the list itself.
        /// </summary>
        private readonly List<ConferenceListItemViewModel> itemsToRefresh = new List<ConferenceListItemViewModel>();

        public ConferenceListViewModel()
        {
        }

        public override void UpdateData()
        {
            base.UpdateData();
            // Pending requests point at item view models that are about to be replaced, so they
            // are dropped before the list is rebuilt.
            if (itemsToRefresh.Count > 0)
            {
                lock (itemsToRefresh)
                {
                    itemsToRefresh.Clear();
                }
            }
            ConferenceList = EntitiesManager.Conferencies.Select(o => new ConferenceListItemViewModel(this) { Item = o }).ToList();
            RaisePropertyChanged(() => ConferenceList);
        }

        public async Task RefreshIfNeed()
        {
            if (itemsToRefresh.Count > 0)
            {
                // The queue is copied and emptied inside the lock, then awaited outside it. An
                // await cannot sit inside a lock block, and items queued during the refresh stay
                // for the next call.
                ConferenceListItemViewModel[] itemsArr;
                lock (itemsToRefresh)
                {
                    itemsArr = new ConferenceListItemViewModel[itemsToRefresh.Count];
                    itemsToRefresh.CopyTo(itemsArr);
                    itemsToRefresh.Clear();
                }
                foreach (var item in itemsArr)
                    await item.Refresh();
            }
        }

        public void RequestRefreshing(ConferenceListItemViewModel item)
        {
            lock (itemsToRefresh)
            {
                itemsToRefresh.Add(item);
            }
        }

        public void NavigateConference(ConferenceManifest conferenceManifest)
        {
            IsLoading = true;
            SettingManager.SetSetting("LastOpenedMenuItem", null);
            // A fully downloaded conference opens directly: language, user and menu are set up, a
            // background update starts, and the first menu page is shown.
            if (SettingManager.GetIsConferenceFullyUpdated(conferenceManifest.InternalName))
            {
                EntitiesManager.CurrentConference = conferenceManifest;
                LocalizationStrings.SetStringsLanguage(SettingManager.SelectedLanguage);
                AuthenticationManager.UppdateCurrentUser();
                Nortaren.ViewModels.Menu.MenuListViewModel.Instance.ResetSelectedMenuItemId();
                Nortaren.ViewModels.Menu.MenuListViewModel.Instance.UpdateData();
                Mvx.Resolve<IInternetActivityReporter>().AddInternetActivity();
                UpdateManager.UpdateConference(EntitiesManager.CurrentConference);
                Nortaren.ViewModels.Menu.MenuListViewModel.Instance.NavigateFirstPage(false);
            }
            else
            {
                // The language is read before CurrentConference is assigned and written back
                // afterwards, so the pre-switch value is the one that stays in effect.
                var selectedLanguage = SettingManager.SelectedLanguage;
                EntitiesManager.CurrentConference = conferenceManifest;
                SettingManager.SelectedLanguage = selectedLanguage;
                LocalizationStrings.SetStringsLanguage(SettingManager.SelectedLanguage);
                AuthenticationManager.UppdateCurrentUser();
                // The loading page is asked to update the conference, and the back stack is
                // cleared.
                ShowViewModel<LoadingPageViewModel>(new { updateConferenceFlag = "true" }, BaseViewModel.ClearBackstackPresentationBundle);
            }
        }
    }
}
