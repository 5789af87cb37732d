/*
 * Drives a sign-in screen that accepts either a pass code or a user name with a password, or lets
 * the user skip sign-in. Authenticate subscribes to the shared AuthenticationManager's
 * LoginCompleted event and then calls Login. OnLoginCompleted unsubscribes, clears the loading
 * state, and on success either closes this page or navigates to the first menu page. The flags set
 * by Init decide whether skips are counted and which of the two exits both the success path and
 * the skip path take.
 */
using System;
using System.Windows.Input;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Menu;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;

namespace Nortaren.ViewModels
{
	[NortarenMenuIgnore]
	public class AuthenticationViewModel : BasePageViewModel
	{
		#region Fields

	    private string userName;
        private string password;
        private string passCode;

	    private MvxCommand authenticate;

	    private bool enableSkipCounting;
        private bool isNavigatedFromSettingPage;

	    #endregion
		#region Constructor
		public AuthenticationViewModel()
		{
			// The command is kept in a field so the setters can call RaiseCanExecuteChanged on it,
			// which the ICommand interface does not expose.
			this.authenticate = new MvxCommand(this.Authenticate, () => this.CanAuthenticate);

		    this.SkipAuthentication = new MvxCommand(this.EnterWithoutAuthentication, () => this.IsNotBusy);

		    UsersManager.EnsureUserRegistration();
		}

		#endregion

		#region Public methods

	    public string UserName
	    {
	        get { return this.userName; }
	        set
	        {
	            this.userName = value;
	            this.RaisePropertyChanged(() => this.UserName);
	            // UserName, Password and PassCode each re-raise CanAuthenticate, because its value
	            // depends on all three.
	            this.RaisePropertyChanged(() => this.CanAuthenticate);

	            this.authenticate.RaiseCanExecuteChanged();
	        }
	    }

	    public string Password
	    {
	        get { return this.password; }
	        set
	        {
	            this.password = value;
	            this.RaisePropertyChanged(() => this.Password);
	            this.RaisePropertyChanged(() => this.CanAuthenticate);

	            this.authenticate.RaiseCanExecuteChanged();
	        }
	    }

        public string PassCode
	    {
            get { return passCode; }
	        set
	        {
	            passCode = value;
	            this.RaisePropertyChanged(() => this.PassCode);
	            this.RaisePropertyChanged(() => this.CanAuthenticate);

	            this.authenticate.RaiseCanExecuteChanged();
	        }
	    }

        public string SkipText
	    {
	        get
	        {
	            // If LoadSkipInfo returns 1, remained is 2 and the plural ending is used. At 2,
	            // remained is 1 and the singular ending is used. At 3, only
	            // AuthenticationPassCodeTextLast is returned.
	            var remained = 3 - AuthenticationManager.Instance.LoadSkipInfo();
                if (remained == 0)
                {
                    return LocalizationStrings.AuthenticationPassCodeTextLast;
                }
	            return LocalizationStrings.AuthenticationPassCodeTextStart + " " + remained + " " +
	                   (remained == 1 ? LocalizationStrings.AuthenticationPassCodeTextEndSingle : LocalizationStrings.AuthenticationPassCodeTextEnd);
	        }
	    }

	    public bool CanAuthenticate
	    {
	        // A non-empty pass code is enough on its own. Otherwise both the user name and the
	        // password must be non-empty, and neither case is allowed while busy.
	        get { return this.IsNotBusy && (!string.IsNullOrEmpty(PassCode) || (!String.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.Password))); }
	    }

	    public ICommand DoAuthentication
	    {
	        get { return this.authenticate; }
	    }

	    public ICommand SkipAuthentication { get; private set; }

        public bool IsSkipButtonVisible
	    {
	        get { return true; }
	    }

	    public bool IsShowCountTextVisible
	    {
	        // HideAdditionalText returns true, so this evaluates to false whatever
	        // enableSkipCounting holds.
	        get { return !this.HideAdditionalText && enableSkipCounting; }
	    }

	    public bool HideAdditionalText
	    {
	        get { return true; }
	    }

        /// <summary>
        /// MvvmCross calls Init with the navigation parameters. With the defaults, skips are
        /// counted and success navigates to the first menu page instead of closing this one.
        /// </summary>
        public void Init(bool enableSkipCounting = true, bool isNavigatedFromSettingPage=false)
	    {
            this.enableSkipCounting = enableSkipCounting;
            this.isNavigatedFromSettingPage = isNavigatedFromSettingPage;
	    }

	    public void Authenticate()
	    {
            AddInternetActivity();

	        this.IsLoading = true;

	        // Subscribing before Login means the completion is still caught if Login raises it
	        // synchronously.
	        AuthenticationManager.Instance.LoginCompleted += this.OnLoginCompleted;

            // A non-empty pass code takes precedence, and the user name and password are then
            // ignored.
            if (!string.IsNullOrEmpty(PassCode))
            {
                AuthenticationManager.Instance.Login(this.PassCode, null);
            }
            else
            {
                AuthenticationManager.Instance.Login(this.Password, username: this.UserName);    
            }
            
            this.RaisePropertyChanged(() => this.CanAuthenticate);
		}

        private void OnLoginCompleted(AuthenticationManager.AuthenticationEventArg e)
        {
            RemoveInternetActivity();

            this.IsLoading = false;

            // Unsubscribing here keeps handlers from stacking up when Authenticate runs again
            // after a failure.
            AuthenticationManager.Instance.LoginCompleted -= this.OnLoginCompleted;

            this.RaisePropertyChanged(() => this.CanAuthenticate);

            // Only a null ErrorMessage counts as success. A non-null but empty message is reported
            // using the generic failure text.
            if (e.ErrorMessage == null)
            {
                if (isNavigatedFromSettingPage)
                {
                    Close(this);    
                }
                else
                {
                    MenuListViewModel.Instance.NavigateFirstPage(skipAuthentication: true, firstPageId: MenuListViewModel.Instance.SelectedMenuItemId);
                }
                return;
            }

            this.ReportError(string.IsNullOrEmpty(e.ErrorMessage) ? LocalizationStrings.AuthenticationFailedErrorMessage : e.ErrorMessage);
        }

        private void EnterWithoutAuthentication()
        {
            // A skip is saved only when counting was enabled through Init.
            if (enableSkipCounting)
            {
                AuthenticationManager.Instance.SaveAuthenticationSkipped();
            }

            if (isNavigatedFromSettingPage)
            {
                Close(this);
            }
            else
            {
                MenuListViewModel.Instance.NavigateFirstPage(skipAuthentication: true, firstPageId: MenuListViewModel.Instance.SelectedMenuItemId);
            }
        }

	    #endregion
	}
}
