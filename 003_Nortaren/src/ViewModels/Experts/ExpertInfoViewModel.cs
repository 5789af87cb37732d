/*
 * Wraps one business entity as a bindable item for lists and profiles, reading names, subtitle,
 * photo, bio and compatibility from the entity's Fields each time they are requested. Like state
 * lives in expertsRating. Setting it records a vote, drives IsLiked and ShareButtonText, and sets
 * the lower bound that RatingVotesCount enforces. RatingCommand toggles the like together with the
 * vote count and the favorite state. The other commands open the profile, appointment,
 * authentication or conversation pages, or share text built from metadata. Most members read Item,
 * which only the constructor that takes an entity sets.
 */
using System;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;
using Cirrious.CrossCore;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Converters;
using Nortaren.ViewModels.Appointments;
using Nortaren.ViewModels.Chat.UiController.ViewModels.Conversation;

using System.Collections.Generic;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.DAL;
using System.Linq;
using Android.Graphics;
using System.Globalization;

namespace Nortaren.ViewModels.Experts
{
    public class ExpertInfoViewModel : ListItemViewModel<BusinessEntityBase>
    {
		public ExpertInfoViewModel()
		{
		}

		public ExpertInfoViewModel(BusinessEntityBase expert)
			: base()
		{
			Item = expert;

			RaisePropertyChanged(() => FullName);
			RaisePropertyChanged(() => Subtitle);
			RaisePropertyChanged(() => ExpertsPhoto);
			RaisePropertyChanged(() => ExpertsRating);
            // Assigning through the property rather than the field also passes the starting
            // favorite state to VotesManager.SetVote and raises IsLiked and ShareButtonText.
            ExpertsRating = DataManager.IsFavoriteItem(Item, Item.CollectionName) ? 1 : 0;
        }

		public Color BadgeConferenceAccentColor
		{
			get 
			{
                // Android.Graphics.Color is a struct, so changing the alpha affects only this
                // copy; 78 of 255 gives about 31% opacity.
                var color = ConferenceAccentColor;
                color.A = 78;
                return color;
			}
		}

	    public string ExpertsGroups { get; set; }

        public int RatingVotesCount
        {
            get
            {
                return Item.GetValueOrDefault<int>("RatingVotesCount");
            }
            set
            {
                // The count never drops below 1 while liked, or below 0 otherwise. For example,
                // liked with value 0 stores 1, and unliked with value -1 stores 0.
                var finalValue = Math.Max(value, IsLiked ? 1 : 0);
                
                // Entities without this field ignore the assignment and raise no change.
                if (Item.Fields.Contains("RatingVotesCount"))
                {
                    Item.Fields["RatingVotesCount"].Value = finalValue;
                    RaisePropertyChanged(() => RatingVotesCount);
                    RaisePropertyChanged(() => ShareButtonText);
                    RaisePropertyChanged(() => LikeButtonTitle);
                }
            }
        }

        public string LikeButtonTitle
        {
            get
            {
                return LocalizationStrings.ExpertLike;
            }
        }

        public double Compatibility
        {
            get
            {
                var likenessValueFieldExists = Item.Fields.Contains("Compatibility");
                // The cast unboxes, so a stored non-zero value must be a double; a missing, null
                // or zero value gives 0.
                var compatibilityValue = likenessValueFieldExists && Item.Fields["Compatibility"].Value != null && !Item.Fields["Compatibility"].Value.Equals(0) ? (double)Item.Fields["Compatibility"].Value : 0;

                return compatibilityValue;
            }
        }

        public bool IsCompatibilityVisible
        {
            get
            {
                var hideValuesLessThanValue = DataManager.GetItemsWhere("Parameter", "MinDisplayCompatibilityValue", "Metadata").FirstOrDefault();
                // Without a MinDisplayCompatibilityValue parameter the value is never shown.
                if (hideValuesLessThanValue == null)
                {
                    return false;
                }
                var value = hideValuesLessThanValue.Fields["Value"];
                if (Item.Fields.Contains("Compatibility") && value != null && value.Value != null)
                {
                    double realValue;
                    // An unparsable threshold stays 0.
                    double.TryParse(value.Value.ToString(), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out realValue);

                    var likenessValueFieldExists = Item.Fields.Contains("Compatibility");
                    var compatibilityValue = likenessValueFieldExists && Item.Fields["Compatibility"].Value != null ? (double)Item.Fields["Compatibility"].Value : 0;
                    // With threshold 0.6, a compatibility of 0.75 is shown and 0.5 is hidden; a
                    // null compatibility counts as 0.
                    if (compatibilityValue >= realValue)
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        public bool IsAppointmentAndSendButtonsVisible
        {
            get
            {
                // The buttons appear for anonymous users and for any profile other than the
                // signed-in user's own.
                return !AuthenticationManager.IsUserAuthenticated || !AuthenticationManager.CheckUserIsCurrent(Item.ID, Item.CollectionName);
            }
        }

        public bool IsAppointmentsVisible
        {
            get
            {
                return false;
            }
        }

		public string ProfileFullName 
		{
			get
			{
			    // Parts are trimmed and blank ones are skipped, so a missing middle name leaves a
			    // single space between the first and last names.
			    var result = new List<string>();

				if (Item != null)
				{
                    var firstName = (string)Item.Fields["FirstName"].Value;
                    var lastName = (string)Item.Fields["LastName"].Value;
                    var middleName = (string)Item.Fields["MiddleName"].Value;  

                    if (!string.IsNullOrWhiteSpace(firstName))
                    {
                        result.Add(firstName.Trim());
                    }

                    if (!string.IsNullOrWhiteSpace(middleName))
                    {
                        result.Add(middleName.Trim());
                    }

		            if (!string.IsNullOrWhiteSpace(lastName))
		            {
		                result.Add(lastName.Trim());
		            }
				}

				return string.Join(" ", result);
			}
		}

        /// <summary>
        /// Follows the joining rules of ProfileFullName without the middle name; ToString and the
        /// default share text both use it.
        /// </summary>
        public string FullName
        {
            get
            {
                var result = new List<string>();

                if (Item != null)
                {
                    var firstName = (string)Item.Fields["FirstName"].Value;
                    var lastName = (string)Item.Fields["LastName"].Value;

                    if (!string.IsNullOrWhiteSpace(firstName))
                    {
                        result.Add(firstName.Trim());
                    }

                    if (!string.IsNullOrWhiteSpace(lastName))
                    {
                        result.Add(lastName.Trim());
                    }
                }

                return string.Join(" ", result);
            }
        }

        public virtual string Subtitle
		{
			get
			{
				var result = new List<string>();

				if (Item != null)
				{
                    var status = (string)Item.Fields["Position"].Value;
                    var viewTitle = (string)Item.Fields["Organization"].Value;

                    // Organization comes before Position, and the comma appears only between two
                    // non-blank parts, so an organization alone has no trailing comma.
                    if (!string.IsNullOrWhiteSpace(viewTitle))
                    {
                        result.Add(viewTitle.Trim());
                    }

					if (!string.IsNullOrWhiteSpace(status))
					{
						result.Add(status.Trim());
					}
				}

				return string.Join(", ", result);
			}
		}

        public virtual string ExpertsPhoto
        {
            get
            {
                // Null when no entity is set, and also when the stored value is not a string.
                return Item != null ? Item.Fields["Photo"].Value as string : null;
            }
        }

        public virtual string ExpertsOriginalPhoto
        {
            get
            {
                return Item != null && Item.Fields.Contains("OriginalPhoto") ? Item.Fields["OriginalPhoto"].Value as string : null;
            }
        }

        public string ExpertsDescription
        {
            get
            {
                // Without a Bio field this returns an empty string and builds no HTML.
                return !Item.Fields.Contains("Bio") ? "" : HtmlConverter.BuildHtml((string)Item.Fields["Bio"].Value, 0, false);
            }
        }

        public bool IsExpertDescriptionVisible
        {
            get
            {
                return Item.Fields.Contains("Bio") && !string.IsNullOrWhiteSpace((string)Item.Fields["Bio"].Value);
            }
        }

		private double expertsRating;

        public bool IsLiked
        {
            get
            {
                // Any non-zero rating counts as liked.
                return ExpertsRating != 0;
            }
        }

        public double ExpertsRating
		{
			get
			{
				return expertsRating;
			}
			set
			{
				expertsRating = value;

				VotesManager.SetVote(Item.CollectionName, Item.ID, value);

				RaisePropertyChanged(() => ExpertsRating);
                RaisePropertyChanged(() => IsLiked);
                RaisePropertyChanged(() => ShareButtonText);
			}
		}
		public string ShareButtonText
        {
			get
			{
				// Shows the rating as text, for example "1" when liked and "0" otherwise.
				return ExpertsRating.ToString();
			}
		}

		public bool IsOnline { get {return true;} }

        public bool IsLoading { get; set;}

		public ICommand RatingCommand
		{
			get
			{
				return new MvxCommand<string>(id =>
					{
                        // ExpertsRating changes before RatingVotesCount so the count setter's
                        // lower bound sees the new IsLiked. Unliking at count 1 gives 0, where the
                        // old liked state would have kept 1. The id argument is not read.
                        if (ExpertsRating == 0)
                        {
                            ExpertsRating = 1;
                            RatingVotesCount += 1;
                        }
                        else
                        {
                            ExpertsRating = 0;
                            RatingVotesCount -= 1;
                        }
                        var favoritesMgr = Mvx.Resolve<IFavoritesManager>();
                        // The favorite state is flipped after the local values change, and the
                        // command does not read back any result.
                        favoritesMgr.ChangeFaveState(Item, Item.CollectionName);
					});
			}
		}

		public ICommand AppointmentCommand
		{
			get
			{
                return new MvxCommand(() =>
					{
						// When authentication is disabled, users go straight to the appointment
						// page.
						if (AuthenticationManager.CheckIfAuthenticationIsEnabled() && 
                            !AuthenticationManager.IsUserAuthenticated)
						{
							ShowViewModel<AuthenticationViewModel>(new { isNavigatedFromSettingPage = true});
							return;
						}
                        ShowViewModel<AppointmentProfilePageViewModel>(new { participantId = Item.ID, collectionName = Item.CollectionName });
					});
			}
		}

		public ICommand ShareCommand {
			get {
				return new MvxCommand (() => 
					{
                        var expertShareFormat = FullName;
                        var expertLink = "http://conference-app.example";
                        var entity = DataManager.GetItemsWhere("Parameter", "ExpertShare", "Metadata").FirstOrDefault();
                        if (entity != null)
                        {
                            // The parameter must hold at least two lines. The first is formatted
                            // with {0} the profile name, {1} the subtitle and {2} the
                            // compatibility. The second is formatted with {0} the item ID and {1}
                            // the stored ParticipantId, or "0" when none is set.
                            var dataforShare = ((string)entity.Fields["Value"].Value).Split(new[]{"\n"}, StringSplitOptions.None);
                            expertShareFormat = string.Format(dataforShare[0], ProfileFullName, Subtitle, Compatibility);
                            expertLink = string.Format(dataforShare[1], Item.ID, SettingManager.GetSetting<string>("ParticipantId")??"0");
                        }
                        Share("", expertShareFormat, expertLink);
                    }
                );
			}
		}

        public ICommand SendMessageCommand
        {
            get
            {
				return new MvxCommand(
                    () =>
				{
					// The flag is set before the asynchronous check so the view can show progress
					// until the callback runs.
					IsLoading = true;
					RaisePropertyChanged(() => IsLoading);

					var manager = Mvx.Resolve<IAccessManager>();
                    manager.CheckAccessAsync(AccessAreas.SendMessages,
						(hasAccess, isCanceled) =>
						{
							// Bound properties are changed on the main thread. The loading flag is
							// cleared on every outcome, including cancellation.
							InvokeOnMainThread(() =>
							{
								IsLoading = false;
								RaisePropertyChanged(() => IsLoading);

								if (isCanceled)
								{
									return;
								}

								// Cancellation ends silently, while a denied check reports an
								// error and stays on the page.
								if (!hasAccess)
								{
									ReportError(LocalizationStrings.AccessManagerQuestionsAccessError);
									return;
								}
                                    
                                ShowViewModel<ConversationViewModel>(new { contactCollection = this.Item.CollectionName, contactId = this.Item.ID });
							});
						});
				}
                );
            }
        }

        /// <summary>
        /// Callers do not wait for this; the notifications run only after the vote count request
        /// completes, so bindings then reread RatingVotesCount from the item.
        /// </summary>
        public async void UpdateLikes()
        {
            await Nortaren.Mobile.Core.BL.Managers.VotesManager.GetRatingVotesCount(this.Item);

            this.RaisePropertyChanged(()=>this.LikeButtonTitle);
            this.RaisePropertyChanged(()=>this.RatingVotesCount);
        }

        protected override void TapAction()
		{
            // ExpertsGroups is passed as is, so it is null unless it was set before the tap.
            ShowViewModel<ExpertProfilePageViewModel>(new { id = Item.ID, collectionName = Item.CollectionName, expertsGroups = ExpertsGroups });
		}

		public override string ToString()
		{
			return FullName;
		}
	}
}
