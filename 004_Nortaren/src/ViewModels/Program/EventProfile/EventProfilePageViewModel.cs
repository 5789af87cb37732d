/*
 * Builds the event profile page from an event id and the names of its collections. The constructor
 * fills three dictionaries: one for the event's own info and sub-events, one for the experts list
 * and one for the area item. It then loads the event once and creates Info and an empty date list.
 * UpdateData reloads everything, closing the page if the event no longer exists. Otherwise it
 * fetches sub-events, area, speakers sorted by LastName, the experts title from Metadata and the
 * files, pushes them into the child view models and raises change notifications for each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Views;

using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.CustomDataTypes;
using Nortaren.ViewModels.Areas;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.Files;

using Cirrious.MvvmCross.ViewModels;




namespace Nortaren.ViewModels.Program.EventProfile
{
    public class EventProfilePageViewModel :BasePageViewModel
    {
        public Dictionary<string, string> CollectionNames;
        /// <summary>
        /// In ExpertCollectionNames and AreaCollectionNames, "collectionName" means that view
        /// model's own collection, and "eventsCollectionName" points back to the events collection.
        /// </summary>
        public Dictionary<string, string> ExpertCollectionNames;
        public Dictionary<string, string> AreaCollectionNames;
        private readonly long eventId;
        private BusinessEntityBase currentEvent;
        private List<BusinessEntityBase> subEvents;
        private IEnumerable<BusinessEntityBase> experts;
        private BusinessEntityBase currentArea;
        public EventProfilePageViewModel( long id, string collectionName, string areaCollectionName, string expertsCollectionName, string eventTagsCollectionName )
        {
            eventId = id;
            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add( "collectionName", collectionName );
            CollectionNames.Add( "areaCollectionName", areaCollectionName );
            CollectionNames.Add( "expertsCollectionName", expertsCollectionName );
            CollectionNames.Add( "eventTagsCollectionName", eventTagsCollectionName );
            ExpertCollectionNames = new Dictionary<string, string>();
            ExpertCollectionNames.Add( "collectionName", expertsCollectionName );
            ExpertCollectionNames.Add( "eventsCollectionName", collectionName );
            // The experts groups collection name is fixed, not taken from a constructor argument.
            ExpertCollectionNames.Add("expertsGroups","ParticipantsGroups");
            AreaCollectionNames = new Dictionary<string, string>();
            AreaCollectionNames.Add( "collectionName", areaCollectionName );
            AreaCollectionNames.Add( "eventsCollectionName", collectionName );
            // If the event is missing here, Info starts with a null Item; the next UpdateData then
            // closes the page.
            currentEvent = DataManager.GetItem( eventId, CollectionNames[ "collectionName" ] );
            Info = new EventInfoViewModel( currentEvent, CollectionNames );
            // The date list starts with no events, and its SourceEvents is first assigned in
            // UpdateData.
            EventsGroupedCollection = new EventsDateListViewModel( CollectionNames );
            RaisePropertyChanged( "Info" );
        }
        public EventInfoViewModel Info { get; set; }
        [Obsolete("Похоже оно не используется")]
        public ListSubtitleViewModel ExpertsListSubheader
        {
            get { return new ListSubtitleViewModel(ExpertsCollectionTitle); }
        }
        [Obsolete("Похоже оно не используется")]
        public ListSubtitleViewModel EventsListSubheader
        {
            get { return new ListSubtitleViewModel(LocalizationStrings.EventProfilePageViewModelEventsListSubheader); }
        }
        public EventsDateListViewModel EventsGroupedCollection { get; set; }
        /// <summary>
        /// Set only in UpdateData, and only when the Metadata entry yields a second token;
        /// otherwise it keeps its previous value, which is null at first.
        /// </summary>
        public string ExpertsCollectionTitle { get; set; }
        public string FilesCollectionTitle
        {
            get { return LocalizationStrings.EventProfilePageViewModelFilesCollectionTitle; }
        }
        public ExpertsListViewModel ExpertsCollection { get; set; }
        public AreaListItemViewModel AreaInfo { get; set; }
        public FilesListViewModel Files { get; set; }
        public global::Android.Views.ViewStates Vis
        {
            // Always returns Gone.
            get { return ViewStates.Gone; }
        }

        public override string Title
        {
            get { return LocalizationStrings.EventProfilePageViewModelTitle; }
        }

        public override void UpdateData()
        {
            currentEvent = DataManager.GetItem( eventId, CollectionNames[ "collectionName" ] );
            if ( currentEvent == null )
            {
                // The event was removed from storage, so the page closes instead of showing stale
                // data.
                RequestClose(this);
                return;
            }
            subEvents =  DataManager.GetItemsWhere( "ParentId", currentEvent.ID, CollectionNames[ "collectionName" ] ).ToList();

            // Reset first so an area removed from the event does not stay shown.
            currentArea = null;
            if ( currentEvent.Fields[ "Area" ].Value != null )
            {
                currentArea = DataManager.GetItem( ( long ) currentEvent.Fields[ "Area" ].Value, CollectionNames[ "areaCollectionName" ] );
            }
            // OrderBy is deferred, so the speakers query and the sort run when ExpertsCollection
            // enumerates experts.
            experts = DataManager.GetItemsWithIdsString( ( string ) currentEvent.Fields[ "Speakers" ].Value, CollectionNames[ "expertsCollectionName" ] ).OrderBy( o => ( string ) o.Fields[ "LastName" ].Value ); 
            ExpertsCollection = new ExpertsListViewModel( experts, ExpertCollectionNames );
            var workersType = DataManager.GetItemsWhere("Parameter","ParticipantsGroups","Metadata").FirstOrDefault();
            if ( workersType != null )
            {
                // Value is split into non-empty lines, and the second space-separated token of the
                // first line becomes the title; for "1 Speakers\n2 Guests" the lines are "1
                // Speakers" and "2 Guests", the first splits into "1" and "Speakers", and the
                // title is "Speakers".
                string[] workersTypeLines = workersType.Fields["Value"].Value.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                string[] firstTypeParts = workersTypeLines.Length > 0 ? workersTypeLines[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                if ( firstTypeParts.Length > 1 )
                {
                    ExpertsCollectionTitle = firstTypeParts[1];
                }
            }
            // The same Info instance is kept; UpdateLike and UpdateInfo then re-raise its
            // favourite and area properties for the reloaded Item.
            Info.Item = currentEvent;
            Info.UpdateLike();
            Info.UpdateInfo();
            if ( currentArea != null )
            {
                AreaInfo = new AreaListItemViewModel( currentArea, AreaCollectionNames );
            }
            else
            {
                AreaInfo = null;
            }
            Files = new FilesListViewModel( ( string ) currentEvent.Fields[ "Urls" ].Value );
            // Assigning SourceEvents recomputes the dates, rebuilds the groups and picks the
            // current date, so the current group read below already reflects the new sub-events.
            EventsGroupedCollection.SourceEvents = subEvents;
            if ( EventsGroupedCollection.CurrentEventsGroup != null )
            {
                foreach(var eventInfo in EventsGroupedCollection.CurrentEventsGroup )
                {
                    eventInfo.UpdateLike();
                }
            }
            // Notifications are raised only after every field is set, so bindings never see a
            // half-updated page.
            RaisePropertyChanged( "Info" );
            RaisePropertyChanged( "ExpertsCollectionTitle" );
            RaisePropertyChanged( "ExpertsCollection" );
            RaisePropertyChanged( "EventsGroupedCollection" );
            RaisePropertyChanged( "Files" );
            RaisePropertyChanged( "AreaInfo" );
        }
    }
}
