/*
 * Shows one event's profile page and keeps it filled from DataManager. Init stores the id and
 * collection name and builds the info and sub-event view models; UpdateData then reloads the
 * event, its area and files, and moves to a background thread to load sub-events, speakers and
 * questions. Speaker questions refresh through RefreshQuestionsCommand, at most about every five
 * minutes when the page is shown. The eventId, collectionName and currentEvent fields set in Init
 * are read by every later loading step, so Init must run first.
 */
using System;
using System.Linq;
using System.Text;
using Android.Views;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.Files;
using Nortaren.Helpers;
using System.Windows.Input;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Nortaren.ViewModels.Areas;
using Nortaren.ViewModels.Notes;

namespace Nortaren.ViewModels.Program.EventProfile
{
    public class EventProfilePageViewModel : BasePageViewModel
    {
        #region Fields

        /// <summary>
        /// Set in Init and used as the key for every later reload, note link and question request.
        /// </summary>
        private long eventId;
        private BusinessEntityBase currentEvent;
        private List<BusinessEntityBase> subEvents;
        /// <summary>
        /// Stays null until UpdateExpertsAndSubevents assigns it, which is what
        /// IsListLoadingVisible tests.
        /// </summary>
        private IEnumerable<BusinessEntityBase> experts;
        private BusinessEntityBase currentArea;
        private string collectionName;

        #endregion

        public EventProfilePageViewModel()
        {
            // The command's can-execute check is QuestionsListViewModel.IsQuestionsSupported, so
            // the refresh button follows that global check rather than this event's speaker list.
            RefreshQuestionsCommand = new MvxCommand(UpdateQuestions, QuestionsListViewModel.IsQuestionsSupported);
            QuestionsCollection = new QuestionsListViewModel();
        }

        public void Init(long id, string collectionName)
        {
            eventId = id;
            this.collectionName = collectionName;
            // Info is built from this first load; UpdateData later swaps in a fresh copy of the
            // item through Info.Item.
            currentEvent = DataManager.GetItem(eventId, collectionName);
            Info = new EventInfoViewModel(currentEvent);
            EventsGroupedCollection = new EventsDateListViewModel();
            RaisePropertyChanged("Info");
            RaisePropertyChanged("ExpertsCollection");
            RaisePropertyChanged("Files");
            RaisePropertyChanged("EventsGroupedCollection");
        }

        /// <summary>
        /// True from construction until the background load assigns the experts list;
        /// UpdateExpertsAndSubevents raises the change once it is done.
        /// </summary>
        public bool IsListLoadingVisible
        {
            get { return experts == null; }
        }


        #region Properties

        public ICommand EditNoteCommand
        {

            get
            {
                // A new command is built on each read; it opens the note editor linked to this
                // event and passes the base class initParams in serialized form so the editor can
                // return here.
                return new MvxCommand(() =>
                    ShowViewModel<NoteViewModel>(new
                    {
                        linkedItemCollectionName = collectionName,
                        linkedItemId = eventId,
                        noteType = NoteType.Event,
                        navigatingParams = SerializerHelper.SerializeInitParamsToString(initParams)
                    }));
            }
        }

        public EventInfoViewModel Info
        {
            get; set;
        }

        [Obsolete("Похоже оно не используется")]
        public ListSubtitleViewModel ExpertsListSubheader
        {
            get
            {
                return new ListSubtitleViewModel(ExpertsCollectionTitle);
            }
        }

        [Obsolete("Похоже оно не используется")]
        public ListSubtitleViewModel EventsListSubheader
        {
            get
            {
                return new ListSubtitleViewModel(LocalizationStrings.EventProfilePageViewModelEventsListSubheader);
            }
        }

        public EventsDateListViewModel EventsGroupedCollection { get; set; }

        public string ExpertsCollectionTitle { get; set; }
        public string FilesCollectionTitle { get { return LocalizationStrings.EventProfilePageViewModelFilesCollectionTitle; } }

        public QuestionsListViewModel QuestionsCollection { get; private set; }

        public ExpertsListViewModel ExpertsCollection { get; set; }

        public AreaListItemViewModel AreaInfo { get; set; }

        public FilesListViewModel Files { get; set; }

        public ICommand RefreshQuestionsCommand { get; private set; }

        public ICommand ShowQuestionViewCommand { get; set; }

        /// <summary>
        /// Built anew on each read; if the stored Authentication metadata equals "True" in any
        /// letter case (for example "true"), a user who is not signed in is sent to the sign-in
        /// page and no question form opens.
        /// </summary>
        public ICommand SendQuestionCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    var metadataValue = DataManager.GetItemValue<string>("Parameter", "Authentication", "Metadata");
                    bool checkMetadataValue = String.Equals(metadataValue, bool.TrueString, StringComparison.OrdinalIgnoreCase);
                    if (checkMetadataValue && !AuthenticationManager.IsUserAuthenticated)
                    {
                        ShowViewModel<AuthenticationViewModel>(new { isNavigatedFromSettingPage = true });
                        return;
                    }
                    // Optional hook set from outside and run before the question form opens; a
                    // null value is skipped.
                    if (ShowQuestionViewCommand != null)
                    {
                        ShowQuestionViewCommand.Execute(null);
                    }
                    ShowViewModel<SendExpertMessageViewModel>(new { itemId = Info.Item.ID, collectionName = collectionName, isEvent = true });
                });
            }
        }

        /// <summary>
        /// Static, so the last-refresh time is shared by every instance of this page, and it starts
        /// at the moment the type is first used rather than at zero.
        /// </summary>
        static DateTime QuestionsLastUpdateTime = DateTime.Now;

        public bool IsQuestionsAwailible
        {
            get
            {
                // Questions are offered only when the feature is supported and the event has a
                // non-empty Speakers field.
                return QuestionsListViewModel.IsQuestionsSupported()
                    && !string.IsNullOrEmpty(currentEvent.GetValue<string>("Speakers"));
            }
        }

        public ViewStates Vis
        {
            get
            {
                return ViewStates.Gone;
            }
        }


        public override string Title
        {
            get
            {
                return LocalizationStrings.EventProfilePageViewModelTitle;
            }
        }

        #endregion

        /// <summary>
        /// Refreshes only when more than five minutes have passed since the last refresh on any
        /// instance; for example, a refresh at 10:00 leaves a page shown at 10:04 as it is and
        /// refreshes one shown at 10:06.
        /// </summary>
        public void UpdateQuestionsOnPageShown()
        {
            if (IsQuestionsAwailible && (DateTime.Now - QuestionsLastUpdateTime) > new TimeSpan(0, 5, 0))
            {
                RefreshQuestionsCommand.Execute(null);
            }
        }

        public async void UpdateQuestions()
        {
            if (IsQuestionsAwailible)
            {
                // The time is stamped before the request, so a failed refresh still holds off the
                // next automatic one for five minutes.
                QuestionsLastUpdateTime = DateTime.Now;
                bool operationResult = false;
                AddInternetActivity();
                try
                {
                    // The update runs on a worker thread; a thrown exception counts the same as a
                    // false result, and both show the error message after the activity indicator
                    // is removed.
                    operationResult = await Task.Run(() => QuestionsCollection.UpdateQuestions(eventId));
                }
                catch (Exception)
                {
                    operationResult = false;
                }
                finally
                {
                    RemoveInternetActivity();
                    if (!operationResult)
                        ShowMessage(LocalizationStrings.QuestionsUpdateErrorMessage);
                }
            }
        }

        public async override void UpdateData()
        {
            // The event is read again so edits made since Init show up; if it has been removed,
            // the page closes and nothing else loads.
            currentEvent = DataManager.GetItem(eventId, collectionName);
            if (currentEvent == null)
            {
                Close(this);
                return;
            }
            long areaId = -1;
            // The area is looked up only when the event carries an Area field; otherwise AreaInfo
            // keeps its earlier value.
            if (currentEvent.TryGetValue("Area", out areaId))
                currentArea = DataManager.GetItem(currentEvent.Fields["Area"]);
            Info.Item = currentEvent;
            Info.UpdateInfo();
            if (currentArea != null)
            {
                AreaInfo = new AreaListItemViewModel(currentArea);
                RaisePropertyChanged("AreaInfo");
            }
            // The Urls field is cast to string, so the event must carry that field for the files
            // list to build.
            Files = new FilesListViewModel((string)currentEvent.Fields["Urls"].Value);
            RaisePropertyChanged("Info");
            RaisePropertyChanged("Files");
            RaisePropertyChanged("IsQuestionsAwailible");
            // Sub-events, speakers and questions load on a background thread, so the lists fill in
            // after the page has already shown its basic info.
            await ThreadDispatcher.Value.RunOnBackgroundThread(UpdateExpertsAndSubevents);
        }

        async Task UpdateExpertsAndSubevents()
        {
            // Sub-events are the items in the same collection whose ParentId equals this event's
            // ID.
            subEvents = DataManager.GetItemsWhere("ParentId", currentEvent.ID,collectionName).ToList();
            EventsGroupedCollection.SourceEvents = subEvents;

            // Speakers are the items linked by the event's Speakers field, sorted by LastName.
            experts = DataManager.GetItemsWithLinkField(currentEvent.Fields["Speakers"])
                .OrderBy(o => (string)o.Fields["LastName"].Value);
            ExpertsCollection = new ExpertsListViewModel(experts);
            await QuestionsCollection.RefreshQuestions(eventId);

            // Speaker types are ordered from most to least common, so the most frequent type comes
            // first in the title.
            var expertTypes = experts
                    .GroupBy(o => (string)o.Fields["Type"].Value)
                    .OrderByDescending(o => o.Count())
                    .Select(o => o.Key);

            var workersType = DataManager.GetItemsWhere("Parameter", "ParticipantsGroups", "Metadata").FirstOrDefault();
            // The ParticipantsGroups parameter holds one entry per line; with no such parameter
            // the list is empty and the title ends up empty.
            var workersTypeLines = workersType == null
                ? new string[0]
                : workersType.Fields["Value"].Value.ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var SpeakersTypes = new StringBuilder();
            int i = 0;
            foreach (var type in expertTypes)
            {
                // For each type, the first line that contains the type text is used and its second
                // space-separated word becomes the label; for example, a line "lecturer Lecturers"
                // with type "lecturer" adds "Lecturers", and labels after the first are preceded
                // by ", ".
                string result = workersTypeLines.FirstOrDefault(o => o.Contains(type));
                if (result != null)
                {
                    if (i++ > 0) SpeakersTypes.Append(", ");
                    SpeakersTypes.Append(result.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
            }
            ExpertsCollectionTitle = SpeakersTypes.ToString();
            RaisePropertyChanged("IsListLoadingVisible");
            RaisePropertyChanged("ExpertsCollectionTitle");
            RaisePropertyChanged("ExpertsCollection");
            RaisePropertyChanged("EventsGroupedCollection");

            // Raised last, because FirstExpert reads ExpertsCollection, which is only assigned
            // earlier in this method.
            RaisePropertyChanged(() => FirstExpert);
        }

        public ExpertInfoViewModel FirstExpert
        {
            // Null until the background load has built ExpertsCollection, and also null when the
            // event has no speakers.
            get { return ExpertsCollection == null ? null : ExpertsCollection.Items.FirstOrDefault(); }
        }
    }


}
