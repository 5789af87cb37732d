/*
 * Wraps one event entity for lists and the event profile, reading its Fields and looking up
 * related area, tag, sub-event, speaker and file records through DataManager in collections named
 * by the collectionNames dictionary. No derived value is cached: CurrentArea, Tags and the rest
 * are recomputed on every read, so each access can run a fresh DataManager query. Favourite state
 * is re-announced in three ways: from the favourites manager's FaveStateChanged event, after
 * LikeCommand toggles it, and when an owner calls UpdateLike. UpdateInfo re-announces the
 * area-derived properties after an owner replaces Item. Tapping opens the event profile only when
 * IsGoToProfile finds something to show there.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.Commands;
using Cirrious.MvvmCross.ExtensionMethods;
using Cirrious.MvvmCross.Interfaces.ServiceProvider;

using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.Converters;
using Nortaren.Mobile.Core;
using Nortaren.ApplicationObjects;
using Nortaren.ViewModels.Areas;
using Nortaren.ViewModels.Files;

namespace Nortaren.ViewModels.Program.EventProfile
{
    /// <summary>
    /// The collectionNames dictionary is indexed by the keys collectionName, areaCollectionName,
    /// expertsCollectionName and eventTagsCollectionName, and a missing key throws
    /// KeyNotFoundException when the member that reads it runs.
    /// </summary>
    public class EventInfoViewModel : ListItemViewModel<BusinessEntityBase>, IMvxServiceConsumer
    {
        public EventInfoViewModel( BusinessEntityBase currentEvent, Dictionary<string, string> collectionNames )
        {
            this.collectionNames = collectionNames;
            Item = currentEvent;
            // Subscribes through the WeakEventHandler wrapper, so a favourite change made
            // elsewhere reaches HandleFaveStateChanged and re-raises IsFavorite.
            this.GetService<IFavoritesManagerClient>().FaveStateChanged += new WeakEventHandler<FaveStateChangedEventArgs>(HandleFaveStateChanged).Handler;
            // Item is assigned before this notification so that bindings read the new event.
            RaisePropertyChanged( "Item" );
        }

        /// <summary>
        /// Leaves Item and collectionNames unset; IsFavorite and CurrentArea return false and null
        /// while Item is null, but members that index collectionNames throw until it is provided.
        /// </summary>
        public EventInfoViewModel()
        {
            this.GetService<IFavoritesManagerClient>().FaveStateChanged += new WeakEventHandler<FaveStateChangedEventArgs>(HandleFaveStateChanged).Handler;
        }

        #region Open CurrentArea
        public List<BusinessEntityBase> Tags
        {
            get {
                // The Tags field holds a string of ids resolved against the EventTags collection;
                // a missing field or a null value gives null rather than an empty list.
                if ( Item == null || ! Item.Fields.Contains( "Tags" ) || Item.Fields[ "Tags" ].Value == null )
                    return null;
                return DataManager.GetItemsWithIdsString( ( string ) Item.Fields[ "Tags" ].Value, "EventTags" ).ToList();
            }
        }
        public BusinessEntityBase CurrentArea
        {
            get {
                // Unlike Tags, this does not check Contains, so Item must have an Area field; its
                // value is cast to long as the area id.
                if ( Item == null || Item.Fields[ "Area" ].Value == null )
                    return null;
                return DataManager.GetItem( ( long ) Item.Fields[ "Area" ].Value, collectionNames[ "areaCollectionName" ] );
            }
        }
        public string EventDescription
        {
            get {
                // There is no null check on Item here, so this getter needs Item to be set.
                HtmlConverter converter = new HtmlConverter();
                return converter.StyleHtmlConverter( ( string ) Item.Fields[ "Description" ].Value );


            }
        }

        public bool IsEventDescriptionVisible
        {
            get {
                return !string.IsNullOrWhiteSpace( ( string ) Item.Fields[ "Description" ].Value );
            }
        }
        #endregion
        #region For ListInEventProfile
        public bool IsFavorite
        {
            get {
                if ( Item == null )
                    return false;
                return DataManager.IsFavoriteItem( Item, collectionNames[ "collectionName" ] );
            }
        }
        public string EventTags
        {
            get {
                // Every reference to Tags below runs the lookup again.
                if ( Tags != null && Tags.Count > 0 )
                {
                    string title = "";
                    foreach ( BusinessEntityBase item in Tags )
                    {
                        // Titles are joined with no separator, so tags titled "Talk" and "Panel"
                        // give "TalkPanel".
                        title += ( string ) item.Fields[ "Title" ].Value;
                    }
                    return title;
                }
                return null;
            }
        }
        public string ListItemTagColor
        {
            get {
                if ( Tags != null && Tags.Count > 0 )
                {
                    // Only the first tag's Color value is used; a null first entry yields the
                    // fixed fallback colour string.
                    BusinessEntityBase item = Tags.FirstOrDefault();
                    if ( item == null )
                        return "#00FFFFFF";
                    return ( string ) item.Fields[ "Color" ].Value;
                }
                // With no tags the colour is null, not the fallback string.
                return null;
            }
        }


        public bool IsVisibilityAreaButton
        {
            get {
                if ( CurrentArea != null )
                    return true;
                else return false;
            }
        }
        public string ShortTitle
        {
            get {
                // The result prefers a non-blank ShortTitle, then falls back to Title; with no
                // area it is the empty string.
                if ( CurrentArea != null )
                {
                    if ( CurrentArea.Fields.Contains( "ShortTitle" ) )
                    {
                        bool isShortTitleEmpty = string.IsNullOrWhiteSpace( ( string ) CurrentArea.Fields[ "ShortTitle" ].Value );
                        if ( !isShortTitleEmpty )
                        {
                            return ( string ) CurrentArea.Fields[ "ShortTitle" ].Value;
                        }
                    }
                    return ( string ) CurrentArea.Fields[ "Title" ].Value;
                }
                else return "";
            }
        }
        public bool IsGoToProfile
        {
            get {
                // The checks stop at the first one that finds content, in this order: area,
                // description, child events whose ParentId equals Item.ID, speakers, files parsed
                // from Urls. The Description, Speakers and Urls fields must exist for the later
                // checks to run.
                if ( CurrentArea != null )
                    return true;
                if ( !string.IsNullOrWhiteSpace( ( string ) Item.Fields[ "Description" ].Value ) )
                    return true;
                IEnumerable<BusinessEntityBase> subEvents = DataManager.GetItemsWhere( "ParentId", Item.ID, collectionNames[ "collectionName" ] ).ToList();
                if ( subEvents.Count() > 0 )
                    return true;
                IEnumerable<BusinessEntityBase> experts = DataManager.GetItemsWithIdsString( ( string ) Item.Fields[ "Speakers" ].Value, collectionNames[ "expertsCollectionName" ] );
                if ( experts.Count() > 0 )
                    return true;
                FilesListViewModel files = new FilesListViewModel( ( string ) Item.Fields[ "Urls" ].Value );
                if ( files.Items != null && files.Items.Count() > 0 )
                    return true;
                return false;
            }
        }
        public ICommand GoProfileArea
        {
            get { return new MvxRelayCommand( () => {
                // The area is looked up again when the command runs, so a command created while an
                // area existed navigates nowhere if the area has since gone.
                if(CurrentArea!=null)
                    RequestNavigate<AreaProfilePageViewModel>( parameterValuesObject: new
                                                                            {
                                                                            id = CurrentArea.ID,
                                                                            collectionName = collectionNames[ "areaCollectionName" ],
                                                                            eventsCollectionName = collectionNames[ "collectionName" ]
                                                                            } );
            } ); }
        }
        public ICommand LikeCommand
        {
            // The string argument is ignored; ChangeFaveState acts on Item in the events
            // collection.
            get { return new MvxRelayCommand<string>( (  id ) => {
                this.GetService<IFavoritesManager>().ChangeFaveState( Item, collectionNames[ "collectionName" ] );
                RaisePropertyChanged( "IsFavorite" );
            } ); }
        }

        public void HandleFaveStateChanged(object sender,FaveStateChangedEventArgs e)
        {
            RaisePropertyChanged( "IsFavorite" );
        }

        /// <summary>
        /// Обновляет данные, string.IsFavorite
        /// </summary>
        public void UpdateLike()
        {
            RaisePropertyChanged( "IsFavorite" );
        }
        /// <summary>
        /// EventProfilePageViewModel calls this after replacing Item, because CurrentArea,
        /// ShortTitle and IsVisibilityAreaButton all depend on Item's Area field.
        /// </summary>
        public void UpdateInfo()
        {
            RaisePropertyChanged( "IsVisibilityAreaButton" );
            RaisePropertyChanged( "ShortTitle" );
            RaisePropertyChanged( "CurrentArea" );
        }
        protected override void TapAction()
        {

            // Taps on events with nothing to show do nothing. The navigation passes all four
            // collection names, which is why eventTagsCollectionName must be present in the
            // dictionary.
            if ( IsGoToProfile )
            {
                RequestNavigate<EventProfilePageViewModel>( parameterValuesObject: new
                                                                        {
                                                                        id = Item.ID,
                                                                        collectionName = collectionNames[ "collectionName" ],
                                                                        areaCollectionName = collectionNames[ "areaCollectionName" ],
                                                                        expertsCollectionName = collectionNames[ "expertsCollectionName" ],
                                                                        eventTagsCollectionName = collectionNames[ "eventTagsCollectionName" ]
                                                                        } );
            }
        }
        #endregion
    }
}
