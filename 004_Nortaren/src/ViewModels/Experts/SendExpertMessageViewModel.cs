/*
 * Lets the user send a message to an expert. The user's name and email are stored in app settings,
 * so they carry over between pages, and SendCommand checks the input before posting it through a
 * ServiceClient. The send runs asynchronously. SendComplited then hides the loading view, clears
 * the internet-activity mark set before the call, and either confirms and closes the page or
 * reports an error.
 */
using System.Text.RegularExpressions;
using System.Windows.Input;

using Cirrious.MvvmCross.Commands;

using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;

namespace Nortaren.ViewModels.Experts
{
    public class SendExpertMessageViewModel : BasePageViewModel
    {
        #region Constructors

        public SendExpertMessageViewModel(string key, string collectionName)
            : base()
        {
            CollectionName = collectionName;
            // long.Parse throws on a key that is not a plain integer, so the view model cannot be
            // created with such a key.
            ExpertId = long.Parse(key);
        }

        #endregion

        #region Properties

        private string CollectionName { get; set; }

        /// <summary>
        /// Read from and written to SettingManager on every access instead of a field, so the
        /// values persist across instances.
        /// </summary>
        public string UserFirstName
        {
            get { return SettingManager.GetSetting<string>("UserFirstName"); }
            set { SettingManager.SetSetting("UserFirstName", value); }
        }

        public string UserLastName
        {
            get { return SettingManager.GetSetting<string>("UserLastName"); }
            set { SettingManager.SetSetting("UserLastName", value); }
        }

        public string UserEmail
        {
            get { return SettingManager.GetSetting<string>("UserEmail"); }
            set { SettingManager.SetSetting("UserEmail", value); }
        }

        public long ExpertId { get; set; }

        public string Message { get; set; }

        public bool LoadingViewIsVisible { get; private set; }

        #endregion

        #region Commands
        
        public ICommand SendCommand
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    if (string.IsNullOrWhiteSpace(UserFirstName))
                    {
                        ReportError(LocalizationStrings.SendExpertMessageViewModelUserFirstName);
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(UserEmail))
                    {
                        ReportError(LocalizationStrings.SendExpertMessageViewModelUserEmail);
                        return;
                    }

                    Regex regex = new Regex(@"^([\w\.\-\+]+)@([\w\-]+)((\.(\w){2,})+)$");
                    Match match = regex.Match(UserEmail);
                    if (!match.Success)
                    {
                        ReportError(LocalizationStrings.SendExpertMessageViewModelUserEmail);
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(Message))
                    {
                        ReportError(LocalizationStrings.SendExpertMessageViewModelMessage);
                        return;
                    }

                    LoadingViewIsVisible = true;
                    RaisePropertyChanged("LoadingViewIsVisible");

                    ServiceClient serviceClient = new ServiceClient();
                    // A new client is created and subscribed on each send, and the activity mark
                    // added here is removed in SendComplited.
                    serviceClient.OperationCompleted += SendComplited;
                    this.AddInternetActivity();
                    serviceClient.SendParticipantMessageAsync(ExpertId, string.Format("{0} {1}", UserFirstName, UserLastName), UserEmail,Message);
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    RequestClose(this);
                });
            }
        }

        #endregion

        #region Load confetence data

        public override void UpdateData()
        {
            // Only checks that the expert id still resolves to an item, and closes the page if it
            // does not.
            var user = DataManager.GetItem(ExpertId,CollectionName);
            if (user == null)
            {
                RequestClose(this);
                return;
            }

            // The user fields come from settings, not from the loaded item, so they are only
            // re-announced to the view.
            RaisePropertyChanged("UserFirstName");
            RaisePropertyChanged("UserLastName");
            RaisePropertyChanged("UserEmail");
        }

        #endregion

        #region Support methods

        /// <summary>
        /// The activity mark and loading view are cleared whatever the outcome. Success needs both
        /// the operation's flag and a true "Posted" value in the result.
        /// </summary>
        void SendComplited(object sender, ServiceOperationCompletedEventArgs e)
        {
            RemoveInternetActivity();
            this.LoadingViewIsVisible = false;
            RaisePropertyChanged("LoadingViewIsVisible");

            if (e.Success && (bool)e.Result["Posted"] == true)
            {
                ShowMessage(LocalizationStrings.SendExpertMessageViewModelShowMessage);
                RequestClose(this);
            }
            else
                ReportError(LocalizationStrings.SendExpertMessageViewModelReportError);
        }
  
        #endregion
    }
}
