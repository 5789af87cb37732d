/*
 * Drives the loading screen while the manifest, the user registration and the conference data are
 * updated, switching between a loading block and an error block. Handler wrappers are subscribed
 * to static UpdateManager and UsersManager events and to the start object's popup and resume
 * events. Each completion handler detaches itself after one call, and a failure goes to
 * ProcessError. A successful update of the current conference navigates to the first page, and a
 * popup request asks the view to show a language selector.
 */
namespace Nortaren.ViewModels
{
	using System;
	using System.Collections.Generic;

	using Cirrious.MvvmCross.Commands;
	using Cirrious.MvvmCross.ExtensionMethods;
	using Cirrious.MvvmCross.Interfaces.Localization;
	using Cirrious.MvvmCross.Interfaces.ViewModels;

	using QuaroLin.Nortaren.DataManifest;

	using Nortaren.ApplicationObjects;
	using Nortaren.ApplicationObjects.Managers;
	using Nortaren.Mobile.Core;
	using Nortaren.Mobile.Core.BL.Contracts;
	using Nortaren.Mobile.Core.BL.Entities;
	using Nortaren.Mobile.Core.BL.Managers;
	using Nortaren.Mobile.Core.DAL;

	public class LoadingPageViewModel : BasePageViewModel
	{
		/// <summary>
		/// Null when no language change is in progress; ProcessError branches on this.
		/// </summary>
		private string newLanguage;

		private StartApplicationObject sao;

		/// <summary>
		/// The wrappers are kept in fields so the same Handler delegate can later be unsubscribed
		/// and resubscribed.
		/// </summary>
		private WeakEventHandler<UpdateFinishedEventArgs> updateManifestFinishedHandler;

		private WeakEventHandler<EnsureUserRegistrationFinishedEventArgs> ensureUserRegistrationFinishedHandler;

		private WeakEventHandler<UpdateConferenceFinishedEventArgs> updateConferenceFinishedHandler;

		private WeakEventHandler<EventArgs> SaoAppResumedHandler;

		public LoadingPageViewModel(string newLanguage)
		{
			this.newLanguage = newLanguage;

			this.updateManifestFinishedHandler =
				new WeakEventHandler<UpdateFinishedEventArgs>(this.UpdateManifestFinished);

			this.ensureUserRegistrationFinishedHandler =
				new WeakEventHandler<EnsureUserRegistrationFinishedEventArgs>(this.EnsureUserRegistrationFinished);

			this.updateConferenceFinishedHandler =
				new WeakEventHandler<UpdateConferenceFinishedEventArgs>(this.UpdateManager_UpdateConferenceFinished);

			this.SaoAppResumedHandler =
				new WeakEventHandler<EventArgs>(this.Sao_AppResumed);

			UpdateManager.UpdateManifestFinished +=
				new EventHandler<UpdateFinishedEventArgs>(this.updateManifestFinishedHandler.Handler);

			UsersManager.EnsureUserRegistrationFinished +=
				new EventHandler<EnsureUserRegistrationFinishedEventArgs>(this.ensureUserRegistrationFinishedHandler.Handler);

			UpdateManager.UpdateConferenceFinished +=
				new EventHandler<UpdateConferenceFinishedEventArgs>(this.updateConferenceFinishedHandler.Handler);

			UpdateManager.LoadingPercentageChanged += this.UpdateManager_LoadingPercentageChanged;

			this.LoadingBlockVisible = true;
			this.ErrorBlockVisible = false;

			this.RaisePropertyChanged("LoadingBlockVisible");
			this.RaisePropertyChanged("ErrorBlockVisible");

			// The as cast gives null if the service is not a StartApplicationObject, and the next
			// line would then throw.
			this.sao = this.GetService<IMvxStartNavigation>() as StartApplicationObject;
			this.sao.PopupRequested += (new WeakEventHandler<LanguagePopupRequestEventArgs>(this.Sao_PopupRequested)).Handler;

			this.sao.AppResumed += this.SaoAppResumedHandler.Handler;
		}

		public bool ErrorBlockVisible { get; set; }

		public bool LoadingBlockVisible { get; set; }

		/// <summary>
		/// Set by the view; called on the main thread with the languages offered by a popup
		/// request.
		/// </summary>
		public Action<List<LanguageFormat>> ShowLanguageSelectiorDialog { get; set; }

		public double LoadingPercentage
		{
			get
			{
				return UpdateManager.LoadingPercentage;
			}
		}

		/// <summary>
		/// A new command is built on every read. A chosen language shows the loading block again
		/// and hands the choice back to the start object; a null selection closes this view model.
		/// </summary>
		public MvxRelayCommand<LanguageFormat> LanguageSelectedCommand
		{
			get
			{
				return new MvxRelayCommand<LanguageFormat>(selectedLang =>
				{
					if (selectedLang != null)
					{
						this.LoadingBlockVisible = true;
						this.RaisePropertyChanged("LoadingBlockVisible");

						this.sao.PopupRequestedCompleted(selectedLang);
					}
					else
					{
						this.RequestClose(this);
					}
				});
			}
		}

		public void UpdateManager_UpdateConferenceFinished(object sender, UpdateConferenceFinishedEventArgs e)
		{
			// One-shot: later conference updates reach this handler only after Sao_AppResumed or
			// ChangeLanguage reattaches it.
			UpdateManager.UpdateConferenceFinished -= this.updateConferenceFinishedHandler.Handler;

			this.RemoveInternetActivity();

			if (!e.Success)
			{
				this.ProcessError();
			}
			else
			{
				// Updates for other conferences are ignored; only the current conference ends
				// loading, after the resume and progress subscriptions are removed.
				if (e.InternalConferenceName == SettingManager.CurrentConferenceInternalName)
				{
					this.sao.AppResumed -= this.SaoAppResumedHandler.Handler;
					UpdateManager.LoadingPercentageChanged -= this.UpdateManager_LoadingPercentageChanged;
					HomeViewModel.NavigateFirstPage();
				}
			}
		}

		public void EnsureUserRegistrationFinished(object sender, EnsureUserRegistrationFinishedEventArgs e)
		{
			// Success needs no action here, because loading ends only when the conference update
			// completes.
			UsersManager.EnsureUserRegistrationFinished -= this.ensureUserRegistrationFinishedHandler.Handler;

			if (!e.Success)
			{
				this.ProcessError();
			}
		}

		public void UpdateManifestFinished(object sender, UpdateFinishedEventArgs e)
		{
			UpdateManager.UpdateManifestFinished -= this.updateManifestFinishedHandler.Handler;

			if (!e.Success)
			{
				this.ProcessError();
			}
		}

		private void UpdateManager_LoadingPercentageChanged(object sender, EventArgs e)
		{
			this.RaisePropertyChanged("LoadingPercentage");
		}

		public void Sao_PopupRequested(object sender, LanguagePopupRequestEventArgs e)
		{
			this.LoadingBlockVisible = false;
			this.RaisePropertyChanged("LoadingBlockVisible");

			// The view callback runs on the main thread through InvokeOnMainThread, while the
			// visibility change above is raised from the calling thread.
			this.InvokeOnMainThread(() =>
			{
				this.ShowLanguageSelectiorDialog(e.SupportedLanguages);
			});
		}

		private void ProcessError()
		{
			this.LoadingBlockVisible = false;
			this.ErrorBlockVisible = true;

			this.RaisePropertyChanged("LoadingBlockVisible");
			this.RaisePropertyChanged("ErrorBlockVisible");

			// With a pending language change the user is asked whether to retry. Yes runs
			// ChangeLanguage again with the same language; no restores the strings for the saved
			// SettingManager language and navigates to the first page.
			if (this.newLanguage != null)
			{
				string question = string.Format(LocalizationStrings.LoadingPageViewModelChangeLanguageError, this.newLanguage);
				this.ShowPrompt(
					question, 
					result =>
				{
                    if (result)
					{
						this.ChangeLanguage(this.newLanguage);
					}
					else
					{
						LocalizationStrings.SetStringsLanguage(SettingManager.SelectedLanguage);

						// Just navigates to the current package but ignoring on local error
						HomeViewModel.NavigateFirstPage();
					}
				});
			}
			else
			{
				// Without a language change there is nothing to retry, so only an error report is
				// shown.
				this.ReportError(LocalizationStrings.LoadingPageViewModelReportError);
			}
		}

		private void Sao_AppResumed(object sender, EventArgs e)
		{
			// Removing before adding leaves exactly one subscription whether or not the one-shot
			// handler had already detached, since removing an absent delegate does nothing.
			UpdateManager.UpdateConferenceFinished -= this.updateConferenceFinishedHandler.Handler;
			UpdateManager.UpdateConferenceFinished += this.updateConferenceFinishedHandler.Handler;

			this.LoadingBlockVisible = true;
			this.ErrorBlockVisible = false;

			this.RaisePropertyChanged("LoadingBlockVisible");
			this.RaisePropertyChanged("ErrorBlockVisible");
		}

		private void ChangeLanguage(string newLang)
		{
			this.LoadingBlockVisible = true;
			this.ErrorBlockVisible = false;

			this.RaisePropertyChanged("LoadingBlockVisible");
			this.RaisePropertyChanged("ErrorBlockVisible");
			this.AddInternetActivity();

			// The same remove-then-add pattern resubscribes each one-shot handler exactly once. It
			// runs before ReloadConference so that the reload's completion events reach this view
			// model.
			UpdateManager.UpdateManifestFinished -= this.updateManifestFinishedHandler.Handler;
			UsersManager.EnsureUserRegistrationFinished -= this.ensureUserRegistrationFinishedHandler.Handler;
			UpdateManager.UpdateConferenceFinished -= this.updateConferenceFinishedHandler.Handler;

			UpdateManager.UpdateManifestFinished +=
				new EventHandler<UpdateFinishedEventArgs>(this.updateManifestFinishedHandler.Handler);

			UsersManager.EnsureUserRegistrationFinished +=
				new EventHandler<EnsureUserRegistrationFinishedEventArgs>(this.ensureUserRegistrationFinishedHandler.Handler);

			UpdateManager.UpdateConferenceFinished +=
				new EventHandler<UpdateConferenceFinishedEventArgs>(this.updateConferenceFinishedHandler.Handler);

			UpdateManager.ReloadConference(EntitiesManager.CurrentConference, newLang);
		}
	}
}
