/*
 * Holds the state for a form where the user asks a question about a piece of content. The contact
 * name and email are read from and written to stored settings. Title, success text and question
 * text live on the view model. Init supplies the content details and clears the sent flag, and
 * UpdateData re-announces the contact fields so bound views re-read the settings.
 * SendButtonEnabled is computed from the loading flag, so the two are raised together when loading
 * ends.
 */
using System;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using System.Windows.Input;

namespace Nortaren.ViewModels
{
    [NortarenMenuIgnore]
    [Obsolete]
    public class AskQuestionViewModel : BasePageViewModel
    {
        private string collectionName;
        private string contentType;

        public bool AllowEditContacts
        {
            // True only when the metadata parameter's stored text equals "True" ignoring case, so
            // "true" or "TRUE" also enable editing. Any other value disables it.
            get { return String.Equals(DataManager.GetItemValue<string>("Parameter", "AllowEditContacts", "Metadata"), Boolean.TrueString, StringComparison.OrdinalIgnoreCase); }
        }

        public string UserFirstName
        {
            get { return SettingManager.GetSetting<string>("FirstName");}
            set{ SettingManager.SetSetting("FirstName", value); }
        }

        public string UserLastName
        {
            get { return SettingManager.GetSetting<string>("LastName"); }
            set { SettingManager.SetSetting("LastName", value); }
        }

        public string UserFullName
        {
            get
            {
                // Returns empty only when both parts are empty. Otherwise it joins them with one
                // space, so first name "Ann" with an empty last name gives "Ann " with a trailing
                // space.
                return (string.IsNullOrEmpty(UserFirstName) && string.IsNullOrEmpty(UserLastName))
                           ? String.Empty
                           : UserFirstName + " " + UserLastName;
            }
            set
            {
                // Splits on spaces and line breaks and drops empty entries, so "Ann  Marie\nLee"
                // gives first name "Ann" and last name "Marie Lee". A single word clears the last
                // name, and blank input changes neither name. The value must not be null, since
                // Split is called on it.
                var nameParts = value.Split(new[] { " ", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (nameParts.Any())
                {
                    UserFirstName = nameParts[0];
                    if (nameParts.Count() > 1)
                    {
                        UserLastName = String.Join(" ", nameParts.Skip(1));
                    }
                    else
                    {
                        UserLastName = String.Empty;
                    }
                }
            }
        }

        public string UserEmail
        {
            get { return SettingManager.GetSetting<string>("Email"); }
            set { SettingManager.SetSetting("Email", value); }
        }

        public string ContentTitle
        {
            get; 
            private set;
        }

        public string SuccessMessage
        {
            get;
            private set;
        }

        public string QuestionText
        {
            get;
            set;
        }

        public bool LoadingViewIsVisible
        {
            get;
            private set;
        }

        public bool IsQuestionSent
        {
            get;
            private set;
        }

        public bool SendButtonEnabled
        {
            get
            {
                return !LoadingViewIsVisible;
            }
        }

        public ICommand SendCommand
        {
            get
            {
                return new MvxCommand(() =>
                    {
                        // Taps are ignored while the loading view is shown.
                        if (!SendButtonEnabled)
                            return;

                        IsQuestionSent = true;
                        RaisePropertyChanged(() => IsQuestionSent);
                    });
            }
        }

        public void Init(string collectionName, string contentType, string contentTitle, string successMessage)
        {
            this.collectionName = collectionName;
            this.contentType = contentType;
            this.ContentTitle = contentTitle;
            this.SuccessMessage = successMessage;
            // Resets the sent flag so a reused instance starts in the unsent state.
            this.IsQuestionSent = false;
        }

        public override void UpdateData()
        {
            RaisePropertyChanged(() => UserFullName);
            RaisePropertyChanged(() => UserEmail);
        }

        private void SendCompleted(object sender, ServiceOperationCompletedEventArgs e)
        {
            RemoveInternetActivity();

            // Ends the loading state before checking the result, and raises SendButtonEnabled too
            // because it is computed from LoadingViewIsVisible.
            this.LoadingViewIsVisible = false;
            RaisePropertyChanged(() => LoadingViewIsVisible);
            RaisePropertyChanged(() => SendButtonEnabled);

            // Counts as sent only when the call succeeded and the result has an Id above zero. The
            // result must be a string-keyed dictionary holding a long Id, or the casts throw. Any
            // other outcome reports the localized error.
            if (e.Success &&
                (long)((System.Collections.Generic.Dictionary<string, object>)e.Result)["Id"] > 0L)
            {
                this.IsQuestionSent = true;
                RaisePropertyChanged(() => IsQuestionSent);
            }
            else
                ReportError(LocalizationStrings.AskQuestionViewModelReportError);
        }
    }
}
