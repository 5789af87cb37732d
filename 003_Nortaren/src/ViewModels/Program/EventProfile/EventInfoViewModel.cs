/*
 * Presents one event entity held in Item as bindable display values, reading its named Fields and
 * resolving linked tags, area, child items and a display parameter through DataManager. Every
 * property is computed again on each get, with no caching, so repeated reads repeat the lookups.
 * UpdateInfo raises change notifications for the area-based properties. A tap opens the event
 * profile page only when IsGoToProfile finds something to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Converters;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Areas;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Files;



namespace Nortaren.ViewModels.Program.EventProfile
{
    public class EventInfoViewModel : BusinessItemViewModel<BusinessEntityBase>
    {
        /// <summary>
        /// Sets the wrapped entity. The parameterless constructor leaves Item null, and only Tags,
        /// CurrentArea and ToString test for that.
        /// </summary>
        public EventInfoViewModel(BusinessEntityBase currentEvent)
        {
            Item = currentEvent;
        }

        public EventInfoViewModel()
        {
        }

        public List<BusinessEntityBase> Tags
        {
            get
            {
                // Returns null when there is no Item, no Tags field, or a null Tags value.
                // Otherwise it resolves the linked entities and builds a new list on every read.
                return Item == null || !Item.Fields.Contains("Tags") || Item.Fields["Tags"].Value == null
                           ? null
                           : DataManager.GetItemsWithLinkField(Item.Fields["Tags"]).ToList();
            }
        }

        public BusinessEntityBase CurrentArea
        {
            get
            {
                // The area is resolved only when the stored value is a boxed long. Any other
                // runtime type, such as an int, gives null.
                return Item == null || Item.Fields["Area"].Value == null || Item.Fields["Area"].Value.GetType() != typeof (long)
                           ? null
                           : DataManager.GetItem(Item.Fields["Area"]);
            }
        }

        public string EventTimeString
        {
            get
            {
                DateTime? dateBegin = Item.Fields["DateBegin"].Value as DateTime?;
                DateTime? dateEnd = Item.Fields["DateEnd"].Value as DateTime?;
                var dateConverter = new EventDateTimeToShotConverterClass();
                var timeConverter = new EventTimeToShotConverterClass();
                // Both dates must be present, or the result is an empty string.
                if (!dateBegin.HasValue || !dateEnd.HasValue) return "";
                var begin = dateConverter.Convert(dateBegin, null, null, null) as string;
                string end;
                // When both dates fall on the same calendar day, the end shows only its time,
                // giving "begin – endTime". Otherwise both ends use the date converter.
                if (dateBegin.Value.Date == dateEnd.Value.Date)
                    end = timeConverter.Convert(dateEnd, null, null, null) as string;
                else
                    end = dateConverter.Convert(dateEnd, null, null, null) as string;

                return begin + " – " + end;
            }
        }

        public string EventDescription
        {
            get{return HtmlConverter.BuildHtml((string)Item.Fields["Description"].Value, 0, false);}
        }

        public bool IsEventDescriptionVisible
        {
            // Uses a whitespace check, so a description made only of spaces counts as hidden.
            get { return !string.IsNullOrWhiteSpace((string)Item.Fields["Description"].Value); }
        }

        public string EventTags
        {
            get
            {
                // Tags are listed only when the Metadata collection has a ShowTagsInEventProfile
                // Parameter whose Value equals "True", ignoring case, so "true" also passes. A
                // missing parameter or an empty tag list yields null.
                var parameter = DataManager.GetItemsWhere("Parameter", "ShowTagsInEventProfile", "Metadata").FirstOrDefault();
                if (parameter != null && string.Compare(parameter.Fields["Value"].Value.ToString(), Boolean.TrueString, true) == 0)
                {
                    var tags = Tags;
                    if (tags != null && tags.Count > 0)
                    {
                        return string.Join(", ", tags.Select(tag => (string)tag.Fields["Title"].Value));
                    }
                }
                return null;
            }
        }
        
        public string ListItemTagColor
        {
            get
            {
                // Each mention of Tags queries DataManager again. The result is the first tag's
                // Color, and the transparent fallback applies only when that first element is
                // null.
                if (Tags != null && Tags.Count > 0)
                {
                    var tag = Tags.FirstOrDefault();
                    return tag == null ? "#00FFFFFF" : (string)tag.Fields["Color"].Value;
                }
                return null;
            }
        }

        public bool IsVisibilityAreaButton
        {
            get { return CurrentArea != null; }
        }

        public string ShortTitle
        {
            get
            {
                // Prefers a non-blank ShortTitle and falls back to Title when the field is absent
                // or blank. With no area the result is "", which makes IsShortTitleVisible false.
                if (CurrentArea != null)
                {
                    if (CurrentArea.Fields.Contains("ShortTitle"))
                    {
                        var shortTitleIsEmpty = string.IsNullOrWhiteSpace((string)CurrentArea.Fields["ShortTitle"].Value);
                        return !shortTitleIsEmpty ? (string)CurrentArea.Fields["ShortTitle"].Value : (string)CurrentArea.Fields["Title"].Value;
                    }
                    return (string)CurrentArea.Fields["Title"].Value;
                }
                return "";
            }
        }

        public bool IsShortTitleVisible
        {
            get { return !string.IsNullOrEmpty(ShortTitle); }
        }

        public string ShareText
        {
            get { return LocalizationStrings.TextShare; }
        }

        public bool IsGoToProfile
        {
            get
            {
                // The checks run in order and stop at the first hit: area, description, child
                // items whose ParentId is this ID in the same collection, speakers, then files
                // parsed from Urls.
                if (CurrentArea != null)
                    return true;

                if (!string.IsNullOrWhiteSpace((string)Item.Fields["Description"].Value))
                    return true;

                var children = DataManager.GetItemsWhere("ParentId", Item.ID, Item.CollectionName).ToList();
                if (children.Count() > 0)
                    return true;

                if (!string.IsNullOrWhiteSpace((string)Item.Fields["Speakers"].Value))
                    return true;

                var filesList = new FilesListViewModel((string)Item.Fields["Urls"].Value);
                if (filesList.Items != null && filesList.Items.Count() > 0)
                    return true;

                return false;
            }
        }

        public ICommand GoProfileArea
        {
            get
            {
                // A new command is built on each get. CurrentArea is checked again when the
                // command executes, because the area can change after binding.
                return new MvxCommand(delegate
                    {
                        if (CurrentArea != null)
                            ShowViewModel<AreaProfilePageViewModel>(new {id = CurrentArea.ID, collectionName = CurrentArea.CollectionName});
                    });
            }
        }

        public void UpdateInfo()
        {
            // Notifies only the area-dependent properties, so call this after the Area field
            // changes.
            RaisePropertyChanged(() => IsVisibilityAreaButton);
            RaisePropertyChanged(() => ShortTitle);
            RaisePropertyChanged(() => CurrentArea);
        }

        protected override void TapAction()
        {
            // The tap does nothing when the event has no profile content.
            if (IsGoToProfile)
                ShowViewModel<EventProfilePageViewModel>(new {id = Item.ID, collectionName = Item.CollectionName});
        }

        public override string ToString()
        {
            // Uses Title when an Item is present, and falls back to the base implementation
            // otherwise.
            return Item != null ? Item.Fields["Title"].Value as string : base.ToString();
        }
    }
}
