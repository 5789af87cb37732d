/*
 * Shows one expert's profile. Init stores the id, collection name and group parameter key.
 * UpdateData then loads the entity, wraps it in ExpertInfoViewModel, takes the page title from
 * metadata, starts a compatibility refresh and loads the expert's linked events on a background
 * thread. Expert and the info-pivot flag read through ExpertInfoViewModel, so they stay null or
 * false until UpdateData has run. The commands open a note editor, share a message built from
 * metadata format strings, or, after a confirming prompt, write the expert into the device
 * contacts as one batch of provider operations.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;
using Nortaren.Helpers;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using System.IO;
using System.Linq;
using Nortaren.Mobile.Droid.ImageCacher;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.Notes;
using Nortaren.ViewModels.Program;

namespace Nortaren.ViewModels
{
	public class ExpertProfilePageViewModel
		: BasePageViewModel
	{
		#region Private Fields

		/// <summary>
		/// expertId and collectionName together identify the entity UpdateData loads, and
		/// IsSendButtonsVisible also compares them with the signed-in user.
		/// </summary>
		private long expertId;
		private string title;
        /// <summary>
        /// Names the Parameter item whose Metadata value ParseTitle reads for per-type titles.
        /// </summary>
        private string expertsGroups;
		private string collectionName;
		#endregion

		#region Initialization

		/// <summary>
		/// Must run before UpdateData: it creates EventsGroupedCollection, which UpdateEvents
		/// assigns into, and sets the default title that ParseTitle may later replace.
		/// </summary>
		public void Init(long id, string collectionName, string expertsGroups)
		{
			this.expertId = id;
		    this.collectionName = collectionName;
            this.expertsGroups = expertsGroups;
			
			EventsGroupedCollection = new EventsDateListViewModel();
			title = LocalizationStrings.ExpertProfilePageViewModelTitle;

			// Forwards changes inside the grouped list as a change of the property itself, so
			// bindings on EventsGroupedCollection refresh.
			EventsGroupedCollection.DataChanged += (s, e) => RaisePropertyChanged("EventsGroupedCollection");

			RaisePropertyChanged("IsVisibilityEventsPivotItem");
		}

		#endregion

		#region Public Properties

		public ExpertInfoViewModel ExpertInfoViewModel { get; set; }

        /// <summary>
        /// Stays null until UpdateEvents finishes, so null means still loading, while an empty list
        /// means loaded with no events.
        /// </summary>
        private List<Mobile.Core.BL.Contracts.BusinessEntityBase> events;
		public bool IsListLoadingVisible
		{
			get { return events == null; }
		}

		public BusinessEntityBase Expert
		{
			get
			{
				if (ExpertInfoViewModel == null)
					return null;

				return ExpertInfoViewModel.Item;
			}
			// Assignments made before UpdateData has created ExpertInfoViewModel are dropped and
			// raise no notification.
			set
			{
				if (ExpertInfoViewModel != null)
				{
					ExpertInfoViewModel.Item = value;
					RaisePropertyChanged(() => Expert);
				}
			}
		}

		public bool IsSendButtonsVisible
		{
			 get
			 {
			     // The buttons are hidden only when authentication is enabled and the signed-in
			     // user is this expert, with the same id and the same collection; a signed-out
			     // user still sees them.
			     var isAuthEnabled = AuthenticationManager.CheckIfAuthenticationIsEnabled();
                 var isUserAuthorized = AuthenticationManager.IsUserAuthenticated
                     && AuthenticationManager.CurrentUserId == expertId
                     && AuthenticationManager.CurrentUserCollectionName == collectionName;
			     return !(isAuthEnabled && isUserAuthorized);
			 }
		}

		public bool AddContactButtonIsVisible
		{
			get { return false; }
		}

        public bool IsShareVisible
		{
			get { return false; }
		}

		public EventsDateListViewModel EventsGroupedCollection { get; set; }

		public string Title
		{
			get { return title; }
		}

		public bool IsVisibilityInfoPivotItem
		{
			get
			{
				// The Bio field is cast to string; a null, empty or whitespace bio hides the info
				// pivot.
				if (Expert != null && !string.IsNullOrWhiteSpace((string)Expert.Fields["Bio"].Value))
					return true;


				return false;
			}
		}

		public bool IsVisibilityEventsPivotItem
		{
		    get { return events != null && events.Count > 0; }
		}

		/// <summary>
		/// Must be set before AddToContacts runs, because its ContentResolver applies the contact
		/// batch.
		/// </summary>
		public Context Context { get; set; }

		#endregion

		#region Commands

		public ICommand EditNoteCommand
		{
			get
			{
				// A new command is built on every get, and Expert.ID is read only when the command
				// executes.
				return new MvxCommand(() => ShowViewModel<NoteViewModel>(new { linkedItemCollectionName = collectionName, linkedItemId = Expert.ID, noteType = NoteType.Person, navigatingParams = Nortaren.Helpers.SerializerHelper.SerializeInitParamsToString(initParams) }));
			}
		}

		public ICommand ShareCommand
		{
			get
			{
				return new MvxCommand(() =>
				  {
					string message = ExpertInfoViewModel.ProfileFullName;
					// These defaults are used when no ExpertShare metadata item exists.
					string moreLink = "http://conference.example";
					
					// The metadata Value holds two lines. The first is a message format taking
					// full name, subtitle and compatibility as {0} to {2}. The second is a link
					// format taking the expert id and the ParticipantId setting, with "0" when
					// that setting is null.
					var metadata = DataManager.GetItemsWhere("Parameter", "ExpertShare", "Metadata").FirstOrDefault();
					if (metadata != null)
					{
					  var metadataValues = ((string)metadata.Fields["Value"].Value).Split('\n');
					  message = string.Format(metadataValues[0], ExpertInfoViewModel.ProfileFullName, ExpertInfoViewModel.Subtitle, ExpertInfoViewModel.Compatibility);
					  moreLink = string.Format(metadataValues[1], Expert.ID, SettingManager.GetSetting<string>("ParticipantId") ?? "0");
					}
					Share("", message, moreLink);
				});
			}
		}

		public ICommand AddToContactsCommand
		{
			get
			{
				// The contact is written only when the user confirms the prompt; a false result
				// does nothing.
				return new MvxCommand(() =>
					ShowPrompt(
						string.Format(LocalizationStrings.ExpertProfilePageViewModelAddContactPrompt,
							ExpertInfoViewModel.ProfileFullName), result =>
							{
								if (result)
								{
									AddToContacts();
								}
							}));
			}
		}

		#endregion

		#region Public Methods
		/// <summary>
		/// Closes the page when the entity no longer exists. Otherwise ExpertInfoViewModel must be
		/// set first, because Expert, the visibility flags and ParseTitle all read through it, and
		/// Expert.ID feeds the compatibility request. The loading and events-pivot flags are raised
		/// only after the background events query completes.
		/// </summary>
		public async override void UpdateData()
		{
			var expert = DataManager.GetItem(expertId, collectionName);

			if (expert == null)
			{
				Close(this);
				return;
			}

			ExpertInfoViewModel = new ExpertInfoViewModel(expert);
		    RaisePropertyChanged(() => ExpertInfoViewModel);
			RaisePropertyChanged(() => Expert);
			RaisePropertyChanged(() => IsVisibilityInfoPivotItem);
			RaisePropertyChanged(() => AddContactButtonIsVisible);
            ParseTitle();
			ExpertInfoViewModel.UpdateLikes();

			var compatibilitiesManager = new CompatibilitiesManager();
            // Subscribed before the request starts so completion is not missed;
            // UpdateCompatibilitiesFinished detaches the handler again.
            compatibilitiesManager.UpdateCompatibilitiesFinished += UpdateCompatibilitiesFinished;
			compatibilitiesManager.UpdateCompatibilitiesAsync(new List<long> { Expert.ID });

            await Dispatcher.RunOnBackgroundThread(() => this.UpdateEvents());
			RaisePropertyChanged(() => IsListLoadingVisible);
		    RaisePropertyChanged(() => IsVisibilityEventsPivotItem);
		}

		/// <summary>
		/// Runs off the main thread. events is assigned here, but SourceEvents is set back on the
		/// main thread because it feeds bound UI.
		/// </summary>
		private void UpdateEvents()
		{
		    events = DataManager.GetLinkedItems(CollectionTypes.Events, "Speakers", expertId).ToList();
			InvokeOnMainThread(() => EventsGroupedCollection.SourceEvents = events);
		}

		private void UpdateCompatibilitiesFinished(object sender, EventArgs e)
		{
			// Unsubscribes from the manager that raised the event, then re-raises
			// ExpertInfoViewModel so values shown through it refresh.
			var manager = (CompatibilitiesManager)sender;
			manager.UpdateCompatibilitiesFinished -= UpdateCompatibilitiesFinished;
			
			RaisePropertyChanged(() => ExpertInfoViewModel);
		}
		#endregion

		#region Private Methods
        /// <summary>
        /// Each non-empty metadata line is split on spaces, and its third token becomes the title.
        /// When Expert or its Type field is missing, the first line wins; otherwise the first line
        /// that starts with the Type value plus a space wins. Example: Type "Speaker" and line
        /// "Speaker x Speakers" give the title "Speakers". With no match, the default from Init
        /// stays.
        /// </summary>
        private void ParseTitle()
        {
            var metadata = DataManager.GetItemsWhere("Parameter", expertsGroups, "Metadata").FirstOrDefault();

            // A missing metadata item or Value field leaves the title from Init in place.
            if (metadata == null || !metadata.Fields.Contains("Value"))
                return;

            // Splitting on both '\n' and '\r' with RemoveEmptyEntries handles either line-ending
            // style without yielding empty lines.
            var metadataValues = metadata.Fields["Value"].Value.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var mv in metadataValues)
            {
                if (Expert == null
                    || !Expert.Fields.Contains("Type")
                    || mv.StartsWith(string.Format("{0} ", (string)Expert.Fields["Type"].Value)))
                {
                    var titles = mv.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    title = titles[2];
                    RaisePropertyChanged(() => Title);
                    break;
                }
            }
        }

		/// <summary>
		/// Builds a list of insert operations and applies them as one batch. Row 0 inserts a raw
		/// contact with no account, and every later row uses a back reference to index 0 so it
		/// attaches to that new raw contact id. Phone, email, organization and photo rows are added
		/// only when their data is present. Any exception while building or applying the batch
		/// shows the failure message instead of the success message.
		/// </summary>
		private void AddToContacts()
		{

			var ops = new List<ContentProviderOperation>();
			string firstName = (string)Expert.Fields["FirstName"].Value;
			string middleName = (string)Expert.Fields["MiddleName"].Value;
			string lastName = (string)Expert.Fields["LastName"].Value;
			string phone = (string)Expert.Fields["PhoneNumber"].Value;
			string email = (string)Expert.Fields["Email"].Value;
			string organization = (string)Expert.Fields["Position"].Value;
			string organizationTitle = (string)Expert.Fields["Organization"].Value;
			byte[] imageData = null;
			try
			{
				// Inserting an account is mandatory
				ops.Add(ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri)
					.WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountType, null)
					.WithValue(ContactsContract.RawContacts.InterfaceConsts.AccountName, null)
					.Build());

				// Names
				ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
					.WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
					.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype,
						ContactsContract.CommonDataKinds.StructuredName.ContentItemType)
					.WithValue(ContactsContract.CommonDataKinds.StructuredName.GivenName, firstName ?? "")
					.WithValue(ContactsContract.CommonDataKinds.StructuredName.FamilyName, lastName ?? "")
					.WithValue(ContactsContract.CommonDataKinds.StructuredName.MiddleName, middleName ?? "")
					.Build());

				// Mobile number
				if (!string.IsNullOrWhiteSpace(phone))
				{
					ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
						.WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
						.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype,
							ContactsContract.CommonDataKinds.Phone.ContentItemType)
						.WithValue(ContactsContract.CommonDataKinds.Phone.Number, phone)
						.WithValue(ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type,
							(int) PhoneDataKind.Mobile)
						.Build());
				}

				// Email
				if (!string.IsNullOrWhiteSpace(email))
				{
					ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
						.WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
						.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype,
							ContactsContract.CommonDataKinds.Email.ContentItemType)
						.WithValue(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Data, email)
						.WithValue(ContactsContract.CommonDataKinds.Email.InterfaceConsts.Type,
							(int) EmailDataKind.Work)
						.Build());
				}

				// Organization
				if (!string.IsNullOrWhiteSpace(organizationTitle) || !string.IsNullOrWhiteSpace(organization))
				{
					// Company is filled from the entity's Organization field and Title from its
					// Position field; the row is added when either one is non-blank.
					ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
						.WithValueBackReference(ContactsContract.Data.InterfaceConsts.RawContactId, 0)
						.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype,
							ContactsContract.CommonDataKinds.Organization.ContentItemType)
						.WithValue(ContactsContract.CommonDataKinds.Organization.Company, organizationTitle ?? "")
						.WithValue(ContactsContract.CommonDataKinds.Organization.InterfaceConsts.Type, 3)
						.WithValue(ContactsContract.CommonDataKinds.Organization.Title, organization ?? "")
						.WithValue(ContactsContract.CommonDataKinds.Organization.InterfaceConsts.Type, 3)
						.Build());
				}

				// Photo
				string photoFile = ((ImageCacher) GlobalUrlCacher.Cacher).GetUrl(Expert.GetValue<string>("Photo"));
				if (!string.IsNullOrWhiteSpace(photoFile))
				{
					var bitmap = BitmapFactory.DecodeFile(photoFile);
					var stream = new MemoryStream();
					// The image is re-encoded as JPEG at quality 80 so the provider receives its
					// bytes.
					bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
					imageData = stream.ToArray();

					if (imageData != null)
					{
						ops.Add(
							ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
								.WithValueBackReference("raw_contact_id", 0)
								.WithValue(ContactsContract.Data.InterfaceConsts.Mimetype,
									ContactsContract.CommonDataKinds.Photo.ContentItemType)
								.WithValue(ContactsContract.CommonDataKinds.Photo.PhotoColumnId, imageData)
								.Build());
					}
				}

				Context.ContentResolver.ApplyBatch(
					ContactsContract.Authority, // "com.android.contacts"
					ops);

				ShowMessage(LocalizationStrings.ExpertProfilePageViewModelAddContactSuccess);
			}
			catch
			{
				ReportError(LocalizationStrings.ExpertProfilePageViewModelAddContactFaled);
			}
		}
		#endregion
	}
}
