/*
 * Wraps one stored note entity and serves both as a row in the notes list and as the editor page.
 * The list constructor takes an existing entity and fetches its linked event, person or company
 * from DataManager. The editor instead goes through Init, which gets or creates the note for a
 * linked item and records that item's type and navigation parameters. Editing the text writes into
 * the entity's fields and stamps ModifyDate, and Save stores the note and closes the page. The
 * serialized navigation parameters kept on the note are turned into a dictionary that
 * GoToLinkedItem uses to open the linked item's profile page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Helpers;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Catalog;
using Nortaren.ViewModels.Program.EventProfile;
using Nortaren.Localization;

namespace Nortaren.ViewModels.Notes
{
    public class NoteViewModel : ListItemViewModel<BusinessEntityBase>
    {
        /// <summary>
        /// Set only by the list constructor; an instance created through navigation has no parent,
        /// so OnSave and TapAction skip RequestUpdate for it.
        /// </summary>
        private readonly NotesListViewModel parentViewModel;
        private NoteType noteType;
        private BusinessEntityBase linkedItem;
        private IDictionary<string, string> navigatingParamsDict;
        private bool isDeleting;

        public NoteViewModel()
        {
            Save = new MvxCommand(OnSave);
            DeleteCommand = new MvxCommand(Delete);
        }

        public NoteViewModel(BusinessEntityBase note, NotesListViewModel parentViewModel) : this()
        {
            this.parentViewModel = parentViewModel;
            Item = note;

            noteType = note.GetValue<NoteType>("LinkedItemType");
            // A plain note has no linked item, so no lookup is made for it.
            linkedItem = noteType == NoteType.Note ? null
                : DataManager.GetItem(note.GetValue<long>("LinkedItemId"), note.GetValue<string>("LinkedItemCollectionName"));
            
            GetLinkedItemNavParams();
        }

        public NoteType Type { get { return noteType; } }

        public override string Title { get { return LocalizationStrings.NoteViewModelStaticTitle; } }

        public string Header
        {
            get
            {
                switch (Type)
                {
                    case NoteType.Note:
                        return LocalizationStrings.NoteViewModelStaticTitle;

                    case NoteType.Event:
                    case NoteType.Company:
                        // Reads the linked item's Title; the list's GetItems drops notes whose
                        // linked item is missing, so linkedItem is expected to exist for these
                        // rows.
                        return linkedItem.Fields["Title"].Value as string;

                    case NoteType.Person:
                        // Joins the trimmed first and last names and skips blank ones: " Ann " and
                        // "" give "Ann". With no linked item the result is an empty string.
                        var names = new List<string>();
                        
                        if (linkedItem != null)
                        {
                            var firstName = (string)linkedItem.Fields["FirstName"].Value;
                            var lastName = (string)linkedItem.Fields["LastName"].Value;

                            if (!string.IsNullOrWhiteSpace(firstName))
                            {
                                names.Add(firstName.Trim());
                            }

                            if (!string.IsNullOrWhiteSpace(lastName))
                            {
                                names.Add(lastName.Trim());
                            }
                        }

                        return string.Join(" ", names);

                    default:
                        // Used for any other note type value.
                        return LocalizationStrings.NoteItemNotFound;
                }
            }
        }

        public string Text
        {
            get { return (string)Item.Fields["Text"].Value; }
            set
            {
                // Setting the text also stamps ModifyDate with the current UTC time.
                Item.Fields["Text"].Value = value;
                RaisePropertyChanged(() => Text);
                ModifyDate = DateTime.UtcNow;
            }
        }

        public DateTime ModifyDate
        {
            // The stored value is UTC and is converted to local time when read.
            get { return ((DateTime)Item.Fields["ModifyDate"].Value).ToLocalTime(); }

            private set
            {
                Item.Fields["ModifyDate"].Value = value;
                RaisePropertyChanged(() => ModifyDate);
            }
        }

        public string LocalModifyDate
        {
            get
            {
                var date = (DateTime)Item.Fields["ModifyDate"].Value;
                // "f" is the full date and short time pattern of the current culture.
                return date.ToLocalTime().ToString("f");
            }
        }

        public string Subtitle
        {
            get
            {
                var culture = new CultureInfo(SettingManager.SelectedLanguage);
                // The comparison is exact and case-sensitive against "ru-Ru". That language shows
                // the day and the month name; every other language uses its culture's month-day
                // pattern. Both then add the 24-hour time.
                var dateFormat = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM}, {0:HH:mm}" : "{0:M}, {0:HH:mm}";

                return string.Format(culture, dateFormat, ModifyDate);
            }
        }

        public bool IsDeleting
        {
            get { return isDeleting; }
            // SetProperty raises the change notification only when the value actually changes.
            set { SetProperty(ref isDeleting, value); }
        }

        public ICommand GoToLinkedItem
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Plain notes have no target, so the command does nothing for them.
                    switch (noteType)
                    {
                        case NoteType.Event:
                            ShowViewModel<EventProfilePageViewModel>(navigatingParamsDict);
                            break;

                        case NoteType.Person:
                            ShowViewModel<ExpertProfilePageViewModel>(navigatingParamsDict);
                            break;

                        case NoteType.Company:
                            ShowViewModel<CatalogItemProfilePageViewModel>(navigatingParamsDict);
                            break;
                    }
                });
            }
        }

        public bool IsGoToLinkedItemVisible { get; private set; }

        public ICommand DeleteCommand { get; set; }

        public ICommand Save { get; private set; }

        public void Init(string linkedItemCollectionName, long linkedItemId, NoteType noteType,
            string navigatingParams, bool fromList = false)
        {
            this.noteType = noteType;
            // Fetches an existing note for the linked item or creates one. linkedItem is null in
            // an instance created through navigation, so it is looked up here.
            Item = DataManager.GetOrCreateLinkedNote(linkedItemCollectionName, linkedItemId);
            linkedItem = linkedItem ?? DataManager.GetItem(linkedItemId, linkedItemCollectionName);

            // The type and the raw parameters are written onto the entity, so SaveNote stores them
            // with the note for later list rows.
            Item.Fields["LinkedItemType"].Value = (int)noteType;
            Item.Fields["LinkedItemInitParams"].Value = navigatingParams;
            GetLinkedItemNavParams();

            // The link button appears only when the editor was opened from the list and the linked
            // item was found.
            IsGoToLinkedItemVisible = fromList && linkedItem != null;
        }

        public void OnSave()
        {
            if (parentViewModel != null)
            {
                // To have to update notes list when new note is created
                parentViewModel.RequestUpdate();
            }

            DataManager.SaveNote(Item);
            Close(this);
        }

        protected override void TapAction()
        {
            if (parentViewModel != null)
            {
                // To have to update notes list when any note is opened
                parentViewModel.RequestUpdate();
            }

            // Opens the editor through navigation, passing the note's stored link fields; fromList
            // makes the link button available.
            ShowViewModel<NoteViewModel>(new
            {
                linkedItemCollectionName = (string)Item.Fields["LinkedItemCollectionName"].Value,
                linkedItemId = (long)Item.Fields["LinkedItemId"].Value,
                noteType = noteType,
                navigatingParams = (string)Item.Fields["LinkedItemInitParams"].Value,
                fromList = true
            });
        }

        private void GetLinkedItemNavParams()
        {
            string tmp;
            // The dictionary is replaced only when non-empty parameters are stored; otherwise it
            // keeps its previous value, which may be null.
            if (Item.TryGetValue("LinkedItemInitParams", out tmp) && !string.IsNullOrEmpty(tmp))
            {
                navigatingParamsDict = SerializerHelper.DeserializeToInitParams(tmp);
            }
        }

        public void Delete()
        {
            // Deletes the entity by ID from the "Notes" collection; the list is not refreshed
            // here.
            Nortaren.Mobile.Core.DAL.DataManager.DeleteSystemItem(Item.ID, "Notes");
        }
    }
}
