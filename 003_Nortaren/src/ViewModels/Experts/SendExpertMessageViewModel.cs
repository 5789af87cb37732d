/*
 * Collects a name, an email and a message and sends them either as an event comment or as a
 * message to a participant, depending on the isEvent flag given to Init. Init must run first,
 * because it stores the target item and builds SendCommand. SendCommand validates the input, shows
 * the loading view, registers SendComplited on a new ServiceClient and starts the request. The
 * contact fields are read and written through SettingManager instead of fields. UpdateData closes
 * the page when the target item is missing, and SendComplited reports the outcome and closes the
 * page on success.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Nortaren.Mobile.Core.SAL;

namespace Nortaren.ViewModels.Experts
{
    public class SendExpertMessageViewModel : BasePageViewModel
    {
	    #region Fields

	    /// <summary>
	    /// Event mode changes the message error text and the placeholder, enables the anonymous
	    /// option, and chooses PostEventComment instead of SendParticipantMessageAsync.
	    /// </summary>
	    private bool isEvent;

        /// <summary>
        /// This is the raw anonymous choice; the Anonymous getter ignores it unless
        /// AllowAnonymousQuestion is true.
        /// </summary>
        private bool anonymous;

	    #endregion

	    #region Constructors

		public void Init(long itemId, string collectionName, bool isEvent = false)
	    {
		    this.isEvent = isEvent;
		    this.CollectionName = collectionName;
		    this.ItemId = itemId;

			#region Commands

            this.SendCommand = new MvxCommand(() =>
                {
                    // IsLoading is set before validation, so each failing check below resets it to
                    // false before reporting the error.
                    this.IsLoading = true;

                    // Name and email are required only when not anonymous, and the last name is
                    // never checked.
                    if (!this.Anonymous && String.IsNullOrWhiteSpace(this.UserFirstName))
                    {
                        this.IsLoading = false;
                        this.ReportError(LocalizationStrings.SendExpertMessageViewModelUserFirstName);
                        return;
                    }

                    if (!this.Anonymous && String.IsNullOrWhiteSpace(this.UserEmail))
                    {
                        this.IsLoading = false;
                        this.ReportError(LocalizationStrings.SendExpertMessageViewModelUserEmail);
                        return;
                    }

                    // The pattern needs word characters, dots, hyphens or plus signs before the @,
                    // then one domain label, then one or more dot-separated parts of at least two
                    // word characters each. A domain with no dot part, or with a final part of one
                    // character, fails. A null email is matched as empty text, so Match is never
                    // given null.
                    var regex = new Regex(@"^([\w\.\-\+]+)@([\w\-]+)((\.(\w){2,})+)$");
                    var match = regex.Match(this.UserEmail ?? "");
                    if (!Anonymous && !match.Success)
                    {
                        this.IsLoading = false;
                        this.ReportError(LocalizationStrings.SendExpertMessageViewModelUserEmail);
                        return;
                    }

                    // The message is required in every mode, and its error text follows isEvent.
                    if (String.IsNullOrWhiteSpace(this.Message))
                    {
                        this.IsLoading = false;
                        this.ReportError(this.isEvent ? LocalizationStrings.SendExpertMessageViewModelQuestion : LocalizationStrings.SendExpertMessageViewModelMessage);
                        return;
                    }

                    LoadingViewIsVisible = true;
                    RaisePropertyChanged("LoadingViewIsVisible");
                    

                    var client = new ServiceClient();

                    // AddInternetActivity here is paired with RemoveInternetActivity in
                    // SendComplited.
                    client.OperationCompleted += (sender, e) => SendComplited(sender, e);

                    AddInternetActivity();

					// In event mode, an anonymous sender is posted with an empty name and email.
					// The participant path always sends the stored contact values. With no last
					// name set, the combined name is the first name followed by a space.
					if (isEvent)
						client.PostEventComment(this.ItemId, Anonymous ? "" : String.Format("{0} {1}", this.UserFirstName, this.UserLastName), Anonymous ? "" : this.UserEmail, this.Message);
					else
                        client.SendParticipantMessageAsync(this.ItemId, String.Format("{0} {1}", this.UserFirstName, this.UserLastName), this.UserEmail, this.Message);
                 }
                );

			#endregion
		}

        #endregion

		#region Overridden

	    public string MessagePlaceholder
	    {
		    get
		    {
			    if(!this.isEvent)
				    return LocalizationStrings.SendExpertMessageViewModelMessage;

			    return LocalizationStrings.SendExpertMessageViewModelQuestion;
		    }
	    }

		/// <summary>
		/// This override only adds a notification for IsNotLoading each time IsLoading is set,
		/// because IsNotLoading is derived and raises nothing itself.
		/// </summary>
		public override bool IsLoading
		{
			get
			{
				return base.IsLoading;
			}
			set
			{
				base.IsLoading = value;

				RaisePropertyChanged(() => this.IsNotLoading);
			}
		}

		public bool IsNotLoading
		{
			get
			{
				return !this.IsLoading;
			}
		}

	    #endregion

        #region Properties

		private string CollectionName
		{
			get;
			set;
		}

        /// <summary>
        /// The setter raises no change notification; UpdateData raises it for this property and for
        /// the other contact properties.
        /// </summary>
        public string UserFirstName
        {
            get
            {
                return SettingManager.GetSetting<string>("FirstName");
            }
            set
            {
                SettingManager.SetSetting("FirstName", value);
            }
        }

        public string UserLastName
        {
            get
            {
                return SettingManager.GetSetting<string>("LastName");
            }
            set
            {
                SettingManager.SetSetting("LastName", value);
            }
        }

        public string UserEmail
        {
            get
            {
                return SettingManager.GetSetting<string>("Email");
            }
            set
            {
                SettingManager.SetSetting("Email", value);
            }
        }

		/// <summary>
		/// The setter also raises FieldsEditEnabled, because that value is computed from Anonymous.
		/// </summary>
		public bool Anonymous
	    {
		    get
		    {
				if (AllowAnonymousQuestion)
				{
					return this.anonymous;
				}
					
				return false;
		    }
		    set
		    {
			    this.RaiseAndSetIfChanged(ref anonymous, value);

				this.RaisePropertyChanged(() => this.FieldsEditEnabled);
		    }
	    }

		/// <summary>
		/// Anonymous sending is offered only for event comments, and only when contact editing is
		/// allowed.
		/// </summary>
		public bool AllowAnonymousQuestion
		{
			get
			{
				return isEvent && AllowEditContacts;
			}
		}

		public bool FieldsEditEnabled
		{
			get
			{
				return !this.Anonymous && this.AllowEditContacts;
			}
		}

		public long ItemId
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

		public bool LoadingViewIsVisible { get; private set; }

		public bool AllowEditContacts
	    {
		    get
		    {
				// Contacts are always editable when no user is signed in. For a signed-in user
				// they are editable only when the "AllowEditContacts" metadata parameter equals
				// "True", ignoring case.
				return !AuthenticationManager.IsUserAuthenticated
					|| String.Equals(DataManager.GetItemValue<String>("Parameter", "AllowEditContacts", "Metadata"),
							Boolean.TrueString,
							StringComparison.OrdinalIgnoreCase);
		    }
	    }

        public ICommand SendCommand { get; set; }

        public ICommand CancelCommand
        {
            get
            {
                // A new command is created on each read.
                return new MvxCommand(() => this.Close(this));
            }
        }

        #endregion

        #region Override Methods

        public override void UpdateData()
        {
            // A null or empty collection name falls back to "Participants". A missing item closes
            // the page and skips the notifications.
            var item = DataManager.GetItem(this.ItemId, String.IsNullOrEmpty(this.CollectionName) ? "Participants" : this.CollectionName);
            if (item == null)
            {
                this.Close(this);
                return;
            }

            this.RaisePropertyChanged("UserFirstName");
            this.RaisePropertyChanged("UserLastName");
            this.RaisePropertyChanged("UserEmail");
        }

        #endregion

	    #region EventHandlers

		private void SendComplited(object sender, ServiceOperationCompletedEventArgs e)
		{
			RemoveInternetActivity();

			// The loading view is hidden before the result is inspected, so it is hidden on both
			// outcomes.
			LoadingViewIsVisible = false;
			RaisePropertyChanged("LoadingViewIsVisible");

            // Success is checked first, so Result is read only after a successful call. Result is
            // then taken as a dictionary whose "Posted" entry is cast to bool, and false counts as
            // a failure.
            if (e.Success == false || (bool)(e.Result as Dictionary<string, object>)["Posted"] == false)
            {
                this.ReportError(LocalizationStrings.SendExpertMessageViewModelReportError);
                this.IsLoading = false;
                return;
            }

            // On success, IsLoading is reset after Close; on failure, it is reset before
            // returning.
            this.ShowMessage(LocalizationStrings.SendExpertMessageViewModelShowMessage);
            this.Close(this);
            this.IsLoading = false;
        }

	    #endregion
    }
}
