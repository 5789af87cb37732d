/*
 * Drives startup navigation and a periodic refresh chain. Start opens the first menu page when a
 * manifest and a fully updated current conference exist, and otherwise shows the loading page,
 * first saving a device-matched language if none is stored. StartUpdate begins a chain of
 * self-detaching or remove-then-add handlers: user registration, then manifest update, then
 * language choice (possibly through PopupRequested and PopupRequestedCompleted), then conference
 * update, then compatibility update. A timer repeats StartUpdate every five minutes from Start or
 * Resume until Suspend. The internet-activity indicator raised by StartUpdate or
 * ChooseAndLoadConference is lowered by the completion, failure and abort handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels;
using Nortaren.ViewModels.Chat.Clients;
using Nortaren.ViewModels.Conferences;
using Nortaren.ViewModels.Menu;

namespace Nortaren.ApplicationObjects
{
	/// <summary>
	/// Add this object when want to navigate in App. 
	/// </summary>
	/// <remarks>
	/// With this object we realize all App's logic.
	/// </remarks>
	public class StartApplicationObject : MvxNavigatingObject, IMvxAppStart
	{
		/// <summary>
		/// Time interval, after which will be launched of user list update
		/// </summary>
		private static readonly TimeSpan UpdateInterval = new TimeSpan(0, 5, 0);
		/// <summary>
		/// Created with no due time, so it does not fire until Start or Resume calls Change;
		/// Suspend parks it with Infinite again.
		/// </summary>
		private Timer updateTimer;

		public StartApplicationObject()
		{
			EntitiesManager.FilterConferences = false;

			updateTimer = new Timer(TimerCallback);
		}

		/// <summary>
		/// Raised by ChooseCurrentLanguage with all supported languages when the UI language
		/// matches none of them; the user's choice comes back through PopupRequestedCompleted.
		/// </summary>
		public event EventHandler<LanguagePopupRequestEventArgs> PopupRequested;

		public event EventHandler AppResumed;

		public bool IsAppOpened { get; set; }

		public void Start(object hint = null)
		{
			// Short-circuiting makes sure CurrentConference is non-null before its InternalName is
			// read; when all three conditions hold, the menu opens at once and the refresh runs
			// behind it.
			if (SettingManager.ManifestString != null && EntitiesManager.CurrentConference != null
			    && SettingManager.GetIsConferenceFullyUpdated(EntitiesManager.CurrentConference.InternalName))
			{
				MenuListViewModel.Instance.NavigateFirstPage(false);

				StartUpdate();
			}
			else if (!string.IsNullOrWhiteSpace(SettingManager.SelectedLanguage))
			{
                ShowViewModel<LoadingPageViewModel>(new { ensureUserRegistrationFlag = "true" }, BaseViewModel.ClearBackstackPresentationBundle);
			}
			else
			{
				// This uses CurrentCulture, while ChooseCurrentLanguage uses CurrentUICulture.
				// Each entry splits on '-' and '|' into code, region and title, so "en-US|English"
				// gives ["en","US","English"] and a device language "en" saves "en-US". The loop
				// never breaks, so the last matching entry wins; with no match nothing is saved.
				var name = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

				foreach (var lang in ApplicationConstants.SupportedLanguage)
				{
					var t = lang.Split(new[] { '-', '|' }, StringSplitOptions.RemoveEmptyEntries);
					if (t[0] == name)
					{
						SettingManager.SelectedLanguage = t[0] + "-" + t[1];
					}
				}

                ShowViewModel<LoadingPageViewModel>(new { ensureUserRegistrationFlag = "true" }, BaseViewModel.ClearBackstackPresentationBundle);
			}
			// Both the due time and the period are five minutes, so the first timed refresh comes
			// a full interval after startup.
			updateTimer.Change(UpdateInterval, UpdateInterval);
		}

		public void Resume()
		{
			IsAppOpened = true;

			if (AppResumed != null)
			{
				AppResumed(this, EventArgs.Empty);
			}

			if (AuthenticationManager.IsUserAuthenticated)
			{
				NortarenServiceClient.StartAutoreconnect();
			}

			// Skips the refresh while registration or a conference update is already running, so
			// two chains do not overlap.
			if (!UsersManager.IsEnsuring && !UpdateManager.IsConferenceUpdating)
			{
				StartUpdate();
			}

			// Re-arming restarts the countdown, so the next timed refresh comes five minutes after
			// resuming.
			updateTimer.Change(UpdateInterval, UpdateInterval);
		}

		public void Suspend()
		{
			IsAppOpened = false;

			updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// Language was selected, launch Conference loding.
		/// </summary>
		public void PopupRequestedCompleted(LanguageFormat selectedItem)
		{
			SettingManager.SelectedLanguage = selectedItem.LanguageCode;

			LocalizationStrings.Instance.SetStringsLanguage(selectedItem.LanguageCode);

			ChooseAndLoadConference();
		}

		/// <summary>
		/// Conference files download completed.
		/// </summary>
		public void UpdateManager_UpdateConferenceFinished(object sender, UpdateConferenceFinishedEventArgs e)
		{
            // The indicator is lowered whether or not the update succeeded; compatibilities are
            // updated only on success.
            Mvx.Resolve<IInternetActivityReporter>().RemoveInternetActivity();
			if (e.Success)
			{
				var compatibilitiesManager = new CompatibilitiesManager();
				compatibilitiesManager.UpdateCompatibilitiesAsync(null);
			}
		}

		/// <summary>
		/// App manifest (Remote) was downloaded. Download of the application resources (Content) was launched.
		/// </summary>
		private void UpdateManager_UpdateManifestFinished(object sender, UpdateFinishedEventArgs e)
		{
			// The finally block detaches this handler on every path, including the early return.
			// It therefore runs once per UpdateManifest call, and
			// UsersManager_EnsureUserRegistrationFinished must attach it again.
			try
			{
				if (e.Success)
				{
					// A false result means the language popup was requested and the indicator is
					// already lowered; loading resumes from PopupRequestedCompleted.
					if (ChooseCurrentLanguage())
					{
						Mvx.Resolve<IInternetActivityReporter>().RemoveInternetActivity();

						ChooseAndLoadConference();
					}
				}
				else
				{
					Mvx.Resolve<IInternetActivityReporter>().RemoveInternetActivity();

					if (e.DatabaseWasCorrupted)
					{
						// A corrupted database is rebuilt, and the whole startup decision in Start
						// runs again.
						EntitiesManager.RecreateDataBase();
						Start();

						return;
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				UpdateManager.UpdateManifestFinished -= UpdateManager_UpdateManifestFinished;
			}
		}
		
		public void ReloginAndReload()
		{
			SettingManager.CurrentConferenceInternalName = null;
			// An empty user id also makes TimerCallback skip refreshes until a new id is stored.
			SettingManager.MobileUserId = Guid.Empty;

			Start();
		}
		
		/// <summary>
		/// App manifest (Remote) file was downloaded / found on device
		/// </summary>
		public async void ChooseAndLoadConference(bool isFromAuthentication = false)
		{
			if (EntitiesManager.CurrentConference == null)
			{
				// A conference is picked automatically only when exactly one exists and none was
				// stored before; otherwise the conference list is shown with the back stack
				// cleared.
				if (EntitiesManager.Conferencies.Count == 1 && SettingManager.CurrentConferenceInternalName == null)
				{
					var conference = EntitiesManager.Conferencies.First();

					// SelectedLanguage is read before CurrentConference is assigned and written
					// back afterwards, so the earlier value is what stays stored.
					var language = SettingManager.SelectedLanguage;

					EntitiesManager.CurrentConference = conference;

					SettingManager.SelectedLanguage = language;

                    // Removing before adding keeps a single subscription even when this runs
                    // repeatedly, so each handler fires once per event.
                    UpdateManager.UpdateConferenceFinished -= UpdateManager_UpdateConferenceFinished;
					UpdateManager.UpdateConferenceFinished += UpdateManager_UpdateConferenceFinished;

					UpdateManager.UpdateAborted -= UpdateManager_UpdateAborted;
					UpdateManager.UpdateAborted += UpdateManager_UpdateAborted;

					Mvx.Resolve<IInternetActivityReporter>().AddInternetActivity();

					if (isFromAuthentication)
					{
                        ShowViewModel<LoadingPageViewModel>(new { ensureUserRegistrationFlag = bool.TrueString }, BaseViewModel.ClearBackstackPresentationBundle);
					}
					else
					{
                        UpdateManager.UpdateConference(EntitiesManager.CurrentConference);
					}
				}
				else
				{
					ShowViewModel<ConferenceListViewModel>((IMvxBundle)null, BaseViewModel.ClearBackstackPresentationBundle);
				}
			}
			else
			{
                UpdateManager.UpdateConferenceFinished -= UpdateManager_UpdateConferenceFinished;
                UpdateManager.UpdateConferenceFinished += UpdateManager_UpdateConferenceFinished;

                UpdateManager.UpdateAborted -= UpdateManager_UpdateAborted;
                UpdateManager.UpdateAborted += UpdateManager_UpdateAborted;

				Mvx.Resolve<IInternetActivityReporter>().AddInternetActivity();

				if (isFromAuthentication)
				{
                    ShowViewModel<LoadingPageViewModel>(new { ensureUserRegistrationFlag = bool.TrueString }, BaseViewModel.ClearBackstackPresentationBundle);
				}
				else
				{
					UpdateManager.UpdateConference(EntitiesManager.CurrentConference);
				}
			}
		}

		/// <summary>
		/// Returns true when a language is already stored, when only one language is supported, or
		/// when the UI language matches an entry; it returns false after requesting the popup.
		/// </summary>
		private bool ChooseCurrentLanguage()
		{
			if (!string.IsNullOrEmpty(SettingManager.SelectedLanguage))
			{
				return true;
			}

			string lang = null;
            string langName = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			var langs = new List<LanguageFormat>();

			if (ApplicationConstants.SupportedLanguage.Length == 1)
			{
				// With a single supported language, the whole code before '|' is used whatever the
				// device language is, so "en-US|English" gives "en-US".
				lang = ApplicationConstants.SupportedLanguage.First().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[0];

				SettingManager.SelectedLanguage = lang;

				LocalizationStrings.Instance.SetStringsLanguage(SettingManager.SelectedLanguage);
			}
			else
			{
				// Every entry goes into the popup list as code "xx-YY" plus its title; a
				// UI-language match is remembered, and the last match wins.
				foreach (string language in ApplicationConstants.SupportedLanguage)
				{
					var t = language.Split(new[] { '-', '|' }, StringSplitOptions.RemoveEmptyEntries);
					if (t[0] == langName)
					{
						lang = t[0] + "-" + t[1];
					}
					var l = new LanguageFormat();
					l.LanguageCode = t[0] + "-" + t[1];
					l.LanguageTitle = t[2];
					langs.Add(l);
				}

				if (!string.IsNullOrWhiteSpace(lang))
				{
					SettingManager.SelectedLanguage = lang;

					LocalizationStrings.Instance.SetStringsLanguage(lang);
				}
				else
				{
					// The flow now waits for user input, so the indicator is lowered here; the
					// caller lowers it only on a true result.
					Mvx.Resolve<IInternetActivityReporter>().RemoveInternetActivity();

					if (PopupRequested != null)
					{
						PopupRequested(this, new LanguagePopupRequestEventArgs { SupportedLanguages = langs });
					}

					return false;
				}
			}

			return true;
		}
		
		
		private void UsersManager_EnsureUserRegistrationFinished(object sender, EnsureUserRegistrationFinishedEventArgs e)
		{
			UsersManager.EnsureUserRegistrationFinished -= UsersManager_EnsureUserRegistrationFinished;

			if (e.Success)
			{
				UpdateManager.UpdateManifestFinished -= UpdateManager_UpdateManifestFinished;
				UpdateManager.UpdateManifestFinished += UpdateManager_UpdateManifestFinished;
				// The indicator raised in StartUpdate stays up through the manifest update and is
				// lowered in that update's handler.
				UpdateManager.UpdateManifest();
			}
			else
			{
				Mvx.Resolve<IInternetActivityReporter>().RemoveInternetActivity();
			}
		}

		private void UpdateManager_UpdateAborted(object sender, EventArgs e)
		{
			Mvx.Resolve<IInternetActivityReporter>().RemoveInternetActivity();
		}

		/// <summary>
		/// Runs on a thread-pool thread from the timer. It refreshes only when nothing is updating
		/// and a user id is stored.
		/// </summary>
		private void TimerCallback(object state)
		{
			if (!UsersManager.IsEnsuring && !UpdateManager.IsConferenceUpdating
			    && SettingManager.MobileUserId != Guid.Empty)
			{
				StartUpdate();
			}
		}

		/// <summary>
		/// Starts the refresh chain: it attaches the one-shot registration handler, raises the
		/// indicator, then requests registration.
		/// </summary>
		public void StartUpdate(object state = null)
		{
            UsersManager.EnsureUserRegistrationFinished -= UsersManager_EnsureUserRegistrationFinished;
            UsersManager.EnsureUserRegistrationFinished += UsersManager_EnsureUserRegistrationFinished;

			Mvx.Resolve<IInternetActivityReporter>().AddInternetActivity();
			UsersManager.EnsureUserRegistration();
		}
	}
}
