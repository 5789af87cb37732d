/*
 * Wraps one expert entity for display and for rating. Its name, subtitle, photo and bio text come
 * from the entity's Fields. The collectionNames mapping supplies the "collectionName",
 * "eventsCollectionName" and "expertsGroups" values. Those values are used when a vote is saved
 * and when tap or send-message navigation builds its parameters. Setting ExpertsRating is the only
 * path that changes the entity: it writes the field, notifies the view, saves locally through
 * DataManager and sends the vote to the server.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.Commands;

using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.Converters;

namespace Nortaren.ViewModels.Experts
{
    public class ExpertInfoViewModel :ListItemViewModel<BusinessEntityBase>
    {
        /// <summary>
        /// Leaves Item unset. The name, subtitle and photo getters then return "" or null, but
        /// ExpertsDescription, IsExpertDescriptionVisible and ExpertsRating read Item directly, so
        /// Item must be set before those are read.
        /// </summary>
        public ExpertInfoViewModel()
        {
        }

        public ExpertInfoViewModel(BusinessEntityBase expert, Dictionary<string, string> collectionNames)
        {
            this.collectionNames = collectionNames;
            Item = expert;
            // Raised after Item is assigned so that bindings made before construction finished
            // re-read the values that depend on Item.
            RaisePropertyChanged(() => FullName);
            RaisePropertyChanged(() => Subtitle);
            RaisePropertyChanged(() => ExpertsPhoto);
            RaisePropertyChanged(() => ExpertsRating);
        }

        /// <summary>
        /// With a blank FirstName, only the trimmed LastName is returned and MiddleName is ignored.
        /// Otherwise the result is "First Middle Last", or "First Last" when MiddleName is blank.
        /// For example, " Anna " with middle "" and "Smith" gives "Anna Smith".
        /// </summary>
        public string ProfileFullName
        {
            get
            {
                if (Item != null)
                {
                    var firstName = (string) Item.Fields["FirstName"].Value;
                    if (string.IsNullOrWhiteSpace(firstName))
                        return ((string) Item.Fields["LastName"].Value).Trim();

                    var middleName = (string) Item.Fields["MiddleName"].Value;
                    return string.IsNullOrWhiteSpace(middleName)
                               ? string.Format("{0} {1}",
                                               ((string) Item.Fields["FirstName"].Value).Trim(),
                                               ((string) Item.Fields["LastName"].Value).Trim())
                               : string.Format("{0} {1} {2}",
                                               ((string) Item.Fields["FirstName"].Value).Trim(),
                                               ((string) Item.Fields["MiddleName"].Value).Trim(),
                                               ((string) Item.Fields["LastName"].Value).Trim());
                }

                return "";
            }
        }

        /// <summary>
        /// Like ProfileFullName but it never includes MiddleName. It still falls back to the
        /// trimmed LastName alone when FirstName is blank.
        /// </summary>
        public string FullName
        {
            get
            {
                if (Item != null)
                {
                    var firstName = (string) Item.Fields["FirstName"].Value;
                    
					if (string.IsNullOrWhiteSpace(firstName))
						return ((string) Item.Fields["LastName"].Value).Trim();

                    return string.Format("{0} {1}",
                                         ((string) Item.Fields["FirstName"].Value).Trim(),
                                         ((string) Item.Fields["LastName"].Value).Trim());
                }

                return "";
            }
        }

        /// <summary>
        /// Gives "Position, Organization" when both are non-blank, else whichever one is present,
        /// else "". For example, Position "Professor" with a blank Organization gives "Professor".
        /// </summary>
        public string Subtitle
        {
            get
            {
				if (Item != null)
                {
                    var hasPosition = !string.IsNullOrWhiteSpace((string) Item.Fields["Position"].Value);
                    var hasOrganization = !string.IsNullOrWhiteSpace((string) Item.Fields["Organization"].Value);
                    if (hasPosition && hasOrganization)
                        return string.Format("{0}, {1}",
                                               ((string) Item.Fields["Position"].Value).Trim(),
                                               ((string) Item.Fields["Organization"].Value).Trim());
					if (hasOrganization)
						return ((string) Item.Fields["Organization"].Value).Trim();
					if (hasPosition)
						return ((string) Item.Fields["Position"].Value).Trim();
                }

                return "";
            }
        }
        public string ExpertsPhoto
        {
            get
            {
                if (Item != null)
                {
					// string.Format turns a null field value into "" and any other value into its
					// text, so this returns null only when Item itself is null.
					return string.Format("{0}", Item.Fields["Photo"].Value);
                }
                return null;
            }
        }

        public string ExpertsDescription
        {
            get
            {
                // A new converter is created on every read, and the raw Bio HTML is passed through
                // StyleHtmlConverter each time.
                var convert =new  HtmlConverter();
                return convert.StyleHtmlConverter((string) Item.Fields["Bio"].Value);
            }
    
        }

        public bool IsExpertDescriptionVisible
        {
            get
            {
                // Drives whether the description block is shown: true only when Bio has
                // non-whitespace text.
                return !string.IsNullOrWhiteSpace((string) Item.Fields["Bio"].Value);
            }    
        }

        public double ExpertsRating
        {
            // The vote is stored in the RatingUserVote field as a double, and the getter unboxes
            // it as one.
            get { return (double) Item.Fields["RatingUserVote"].Value; }
            set
            {
                // Order matters: the field is updated before the local save, so SaveItem stores
                // the new vote. The server call uses the same collection name and the entity ID.
                Item.Fields["RatingUserVote"].Value = value;
                RaisePropertyChanged(()=>ExpertsRating);
                DataManager.SaveItem(Item, collectionNames["collectionName"]);
                var serverConnection = new ServiceClient();
                // The returned task is not awaited here, so the setter returns before the server
                // call completes.
                serverConnection.SetUserVoteAsync(collectionNames["collectionName"], Item.ID,value);
            }
        }

    
        public ICommand RatingCommand
        {
            get
            {
                // The string argument is ignored. A vote of 0 becomes 1 and any other value
                // becomes 0, and each toggle goes through the ExpertsRating setter with its save
                // and server call. A new command is created on each read of RatingCommand.
                return new MvxRelayCommand<string>((id) =>
                                                       {
                                                           if (ExpertsRating == 0)
                                                               ExpertsRating = 1;
                                                           else
                                                               ExpertsRating = 0;
                                                       });
            }
        }

        public ICommand SendMessageCommand
        {
            get { return new MvxRelayCommand(() => SerMessageCommandAction()); }
        }

        protected override void TapAction()
        {
            // Passes the entity ID and all three collection names so the profile page can reload
            // the expert and its related events and groups.
            RequestNavigate<ExpertProfilePageViewModel>(new
                                                            {
                                                                id = Item.ID,
                                                                collectionName = collectionNames["collectionName"],
                                                                eventsCollectionName = collectionNames["eventsCollectionName"],
                                                                expertsGroups = collectionNames["expertsGroups"]
                                                            });
        }

        private void SerMessageCommandAction()
        {
            // The ID is passed as a string under "key". Only the expert and events collection
            // names are forwarded, not expertsGroups.
            RequestNavigate<SendExpertMessageViewModel>(new
                                                            {
                                                                key = Item.ID.ToString(),
                                                                collectionName = collectionNames["collectionName"],
                                                                eventsCollectionName = collectionNames["eventsCollectionName"]
                                                            });

        }
    }
}
