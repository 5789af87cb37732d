/*
 * Shows one expert's profile page. UpdateData loads the expert by id, wraps it in an
 * ExpertInfoViewModel, passes the expert's linked events to an EventsDateListViewModel and sets
 * the page title from a metadata parameter. The constructor keeps the collection names in two
 * dictionaries: one for the expert side, and one with the roles swapped for the events list.
 * Expert and the title lookup both read through ExpertInfoViewModel, so they have data only after
 * UpdateData has run. AddToContactsCommand asks for confirmation and then writes the expert as a
 * new device contact in one content-provider batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

using Android.Content;
using Android.Graphics;
using Android.Provider;

using Cirrious.MvvmCross.Commands;
using Cirrious.MvvmCross.Interfaces.ViewModels;

using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using Nortaren.Mobile.Core.SAL.GlobalUrlCacher;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.Program;

namespace Nortaren.ViewModels
{
    public class ExpertProfilePageViewModel : BasePageViewModel
    {
        #region Constructor

        /// <summary>
        /// Id of the expert to load. It is fixed at construction and used by every UpdateData call.
        /// </summary>
        private readonly long expertId;

        /// <summary>
        /// Starts as the localized default title. ParseTitle replaces it only when a matching
        /// metadata line is found.
        /// </summary>
        private string title;

        /// <summary>
        /// Items linked to the expert through the Events/Speakers link. The list is rebuilt on each
        /// UpdateData.
        /// </summary>
        private List<Mobile.Core.BL.Contracts.BusinessEntityBase> events;

        /// <summary>
        /// UpdateData and ParseTitle read the keys "collectionName", "eventsCollectionName" and
        /// "expertsGroups", and the whole dictionary is handed to ExpertInfoViewModel, so these key
        /// strings must match what those readers look up.
        /// </summary>
        private Dictionary<string, string> CollectionNames;

        /// <summary>
        /// The same names from the events list's side. The events collection is its main
        /// collection, the experts collection becomes its experts collection, and the fixed "Areas"
        /// and "EventTags" collections are added.
        /// </summary>
        private Dictionary<string, string> EventCollectionNames;

        public ExpertProfilePageViewModel(long id, string collectionName, string eventsCollectionName, string expertsGroups)
        {
            expertId = id;

            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add("collectionName", collectionName);
            CollectionNames.Add("eventsCollectionName", eventsCollectionName);
            CollectionNames.Add("expertsGroups", expertsGroups);

            EventCollectionNames = new Dictionary<string, string>();
            EventCollectionNames.Add("collectionName", eventsCollectionName);
            EventCollectionNames.Add("areaCollectionName", "Areas");
            EventCollectionNames.Add("expertsCollectionName", collectionName);
            EventCollectionNames.Add("eventTagsCollectionName", "EventTags");
            // The events list gets its dictionary at construction, so all four entries are added
            // before it is created.
            EventsGroupedCollection = new EventsDateListViewModel(EventCollectionNames);

            title = LocalizationStrings.ExpertProfilePageViewModelTitle;

            // Each time the grouped events list changes, the view is told to refresh
            // AndroidScrollInfoList.
            EventsGroupedCollection.DataChanged += (s, e) =>
            {
                RaisePropertyChanged("AndroidScrollInfoList");
            };

            RaisePropertyChanged("IsVisibilityEventsPivotItem");
        }

        #endregion

        #region Properties

        public Experts.ExpertInfoViewModel ExpertInfoViewModel { get; set; }

        /// <summary>
        /// Returns null until UpdateData has created ExpertInfoViewModel. A value set before then
        /// is dropped and raises no change notification.
        /// </summary>
        public Mobile.Core.BL.Contracts.BusinessEntityBase Expert
        {
            get { return ExpertInfoViewModel == null ? null : ExpertInfoViewModel.Item; }
            set
            {
                if (ExpertInfoViewModel != null)
                {
                    ExpertInfoViewModel.Item = value;
                    RaisePropertyChanged("Expert");
                }
            }
        }

        /// <summary>
        /// Always false, so the add-contact button binding stays hidden whatever expert is loaded.
        /// </summary>
        public bool AddContactButtonIsVisible
        {
            get { return false; }
        }

        public EventsDateListViewModel EventsGroupedCollection { get; set; }

        public string Title { get { return title; } }

        /// <summary>
        /// Android context supplied from outside. AddToContacts commits its batch through this
        /// context's ContentResolver, so it must be assigned before the add-contact command runs.
        /// </summary>
        public Context Context { get; set; }

        #endregion

        #region Commands

        /// <summary>
        /// A new command is built on each get. It shows a prompt with the expert's full name and
        /// runs AddToContacts only when the user confirms. It reads ExpertInfoViewModel, so
        /// UpdateData must have run first.
        /// </summary>
        public ICommand AddToContactsCommand
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    ShowPrompt(
                        string.Format(LocalizationStrings.ExpertProfilePageViewModelAddContactPrompt, ExpertInfoViewModel.ProfileFullName),
                        (result) => 
                        {
                            if (result) AddToContacts();
                        });    
                });
            }
        }

        #endregion

        #region Load confetence data

        public override void UpdateData()
        {
            // If the expert no longer exists in the collection, the page asks to close itself and
            // nothing else is loaded.
            var expert = DataManager.GetItem(expertId, CollectionNames["collectionName"]);
            if (expert == null)
            {
                RequestClose(this);
                return;
            }

            events = DataManager.GetLinkedItems("Events","Speakers",expert.ID).ToList();

            // A fresh ExpertInfoViewModel replaces the previous one on every call, which is why
            // the change notifications below come after this assignment.
            ExpertInfoViewModel = new Experts.ExpertInfoViewModel(expert,CollectionNames);
            RaisePropertyChanged("ExpertInfoViewModel");

            RaisePropertyChanged("Expert");
            RaisePropertyChanged("IsVisibilityInfoPivotItem");
            RaisePropertyChanged("IsVisibilityEventsPivotItem");
            RaisePropertyChanged("AddContactButtonIsVisible");

            // Must come after ExpertInfoViewModel is set, because ParseTitle reads
            // Expert.Fields["Type"].
            ParseTitle();

            // The events list receives the new items. Then each event in the current group, if
            // there is one, has its like state refreshed.
            EventsGroupedCollection.SourceEvents = events;

            if (EventsGroupedCollection.CurrentEventsGroup != null)
                foreach (var eventInfoViewModel in EventsGroupedCollection.CurrentEventsGroup)
                    eventInfoViewModel.UpdateLike();
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Reads the experts-groups metadata parameter and splits its value into non-empty lines.
        /// It takes the first line that starts with the expert's Type followed by a space, splits
        /// that line on spaces and uses the third token as the title. For example, the line "2 x
        /// Speaker" with Type "2" gives "Speaker"; a multi-word title keeps only its first word. If
        /// no line matches, the title is left unchanged and no notification is raised.
        /// </summary>
        private void ParseTitle()
        {
            var titlesParameters = DataManager.GetItemsWhere("Parameter", CollectionNames["expertsGroups"], "Metadata").FirstOrDefault();
            string[] titlesStringParametrs = titlesParameters.Fields["Value"].Value.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string titleString in titlesStringParametrs)
                if (titleString.StartsWith(string.Format("{0} ", (string)Expert.Fields["Type"].Value)))
                {
                    string[] titleStringParametrs = titleString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    title = titleStringParametrs[2];
                    RaisePropertyChanged("Title");
                    break;
                }
        }

        /// <summary>
        /// Builds ContactsContract insert operations and applies them as one batch. The expert
        /// fields are read before the try block. Everything from building the operations to showing
        /// the success message is inside it, and any exception there ends in the localized error
        /// report instead.
        /// </summary>
        private void AddToContacts()
        {
            var ops = new List<ContentProviderOperation>();
            string firstName = (string)Expert.Fields["FirstName"].Value;
            string middleName = (string)Expert.Fields["MiddleName"].Value;
            string lastName = (string)Expert.Fields["LastName"].Value;
            string phonenumber = (string)Expert.Fields["PhoneNumber"].Value;
            string email = (string)Expert.Fields["Email"].Value;
            string position = (string)Expert.Fields["Position"].Value;
            string organization = (string)Expert.Fields["Organization"].Value;
            byte[] photo = null;

            try
            {
                // This raw-contact insert must stay at index 0, because every data row below uses
                // a back reference to index 0 to get the new raw contact id.
                ops.Add(ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri)
                    .WithValue("account_type", null)
                    .WithValue("account_name", null).Build());

                // The name row is always added, and null name parts are written as empty strings.
                ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                    // raw contact to add the data rows to by first raw_contact_id
                    .WithValueBackReference("raw_contact_id", 0)
                    // mime type: we want the content item for name: vnd.android.cursor.item/name
                    .WithValue("mimetype", "vnd.android.cursor.item/name")
                    // first name (Data column data2)
                    .WithValue("data2", firstName ?? "")
                    // last name (Data column data3)
                    .WithValue("data3", lastName ?? "")
                    .WithValue("data5", middleName ?? "")
                    .Build()); // and we are done

                //ContactsContract.Data
                if (!string.IsNullOrWhiteSpace(phonenumber))
                    ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                        // raw contact to add the data rows to by first raw_contact_id
                        .WithValueBackReference("raw_contact_id", 0)
                        // mime type: we want the content item for phone numbers: vnd.android.cursor.item/phone_v2
                        .WithValue("mimetype", "vnd.android.cursor.item/phone_v2")
                        // phonenumber url column (Data column data1)
                        .WithValue("data1", phonenumber)

                        // telephone type (Data column data2)
                        .WithValue("data2", 2).Build());

                //ContactsContract.CommonDataKinds.Email
                if (!string.IsNullOrWhiteSpace(email))
                    ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                        // raw contact to add the data rows to by first raw_contact_id
                        .WithValueBackReference("raw_contact_id", 0)
                        // mime type: vnd.android.cursor.item/email_v2
                        .WithValue("mimetype", "vnd.android.cursor.item/email_v2")
                        // email column (Data column data1)
                        .WithValue("data1", email)

                        // email type (Data column data2)
                        .WithValue("data2", 2).Build());

                //ContactsContract.CommonDataKinds.Organization
                if (!string.IsNullOrWhiteSpace(organization) || !string.IsNullOrWhiteSpace(position))
                    ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                        // raw contact to add the data rows to by first raw_contact_id
                        .WithValueBackReference("raw_contact_id", 0)
                        // mime type: vnd.android.cursor.item/organization
                        .WithValue("mimetype", "vnd.android.cursor.item/organization")
                        // organization column (Data column data1)
                        .WithValue("data1", organization ?? "")

                        // organization type (Data column data2)
                        .WithValue("data2", 3)

                        // position (Data column data4)
                        .WithValue("data4", position ?? "")
                        .WithValue("data2", 3)
                        .Build());

                // The photo field is resolved through the URL cache to a local file path. When no
                // path comes back, the contact is saved without a photo.
                string photoPath = GlobalUrlCacher.Cacher.GetUrl((string)Expert.Fields["Photo"].Value, 0);

                if (!string.IsNullOrWhiteSpace(photoPath))
                {
                    // The decoded bitmap is recompressed as JPEG at quality 80 into memory, and
                    // those bytes fill the photo row's data15 column. If decoding yields no
                    // bitmap, Compress throws and the catch block reports the error.
                    var bitmap = BitmapFactory.DecodeFile(photoPath);

                    MemoryStream stream = new MemoryStream();
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);

                    photo = stream.ToArray();

                    if (photo != null)
                        ops.Add(ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri)
                            // raw contact to add the data rows to by first raw_contact_id
                            .WithValueBackReference("raw_contact_id", 0)
                            // mime type: vnd.android.cursor.item/photo
                            .WithValue("mimetype", "vnd.android.cursor.item/photo")
                            // Photo column (Data column data15)
                            .WithValue("data15", photo)
                            .Build());
                }

                // All collected operations are submitted in a single ApplyBatch call to the
                // contacts provider authority, so the back references resolve within the same
                // batch.
                Context.ContentResolver.ApplyBatch("com.android.contacts", ops);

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
