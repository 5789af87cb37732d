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
        public ExpertInfoViewModel()
        {
        }

        public ExpertInfoViewModel(BusinessEntityBase expert, Dictionary<string, string> collectionNames)
        {
            this.collectionNames = collectionNames;
            Item = expert;
            RaisePropertyChanged(() => FullName);
            RaisePropertyChanged(() => Subtitle);
            RaisePropertyChanged(() => ExpertsPhoto);
            RaisePropertyChanged(() => ExpertsRating);
        }

        public string ProfileFullName
        {
            get
            {
                if (Item != null)
                {
                    var middleName = (string) Item.Fields["FirstName"].Value;
                    if (string.IsNullOrWhiteSpace(middleName))
                        return ((string) Item.Fields["LastName"].Value).Trim();

                    var firstMiddleName = (string) Item.Fields["MiddleName"].Value;
                    return string.IsNullOrWhiteSpace(firstMiddleName)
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

        public string FullName
        {
            get
            {
                if (Item != null)
                {
                    var middleName = (string) Item.Fields["FirstName"].Value;
                    
					if (string.IsNullOrWhiteSpace(middleName))
						return ((string) Item.Fields["LastName"].Value).Trim();

                    return string.Format("{0} {1}",
                                         ((string) Item.Fields["FirstName"].Value).Trim(),
                                         ((string) Item.Fields["LastName"].Value).Trim());
                }

                return "";
            }
        }

        public string Subtitle
        {
            get
            {
				if (Item != null)
                {
                    var isPositionEmpty = !string.IsNullOrWhiteSpace((string) Item.Fields["Position"].Value);
                    var isOrganisattionEmpty = !string.IsNullOrWhiteSpace((string) Item.Fields["Organization"].Value);
                    if (isPositionEmpty && isOrganisattionEmpty)
                        return string.Format("{0}, {1}",
                                               ((string) Item.Fields["Position"].Value).Trim(),
                                               ((string) Item.Fields["Organization"].Value).Trim());
					if (isOrganisattionEmpty)
						return ((string) Item.Fields["Organization"].Value).Trim();
					if (isPositionEmpty)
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
					return string.Format("{0}", Item.Fields["Photo"].Value);
                }
                return null;
            }
        }

        public string ExpertsDescription
        {
            get
            {
                var convert =new  HtmlConverter();
                string adapter=convert.StyleHtmlConverter((string) Item.Fields["Bio"].Value);
                return adapter;
            }
    
        }

        public bool IsExpertDescriptionVisible
        {
            get
            {
                var isExpertDescriptionVisible = !string.IsNullOrWhiteSpace((string) Item.Fields["Bio"].Value);
                return isExpertDescriptionVisible;
            }    
        }

        public double ExpertsRating
        {
            get { return (double) Item.Fields["RatingUserVote"].Value; }
            set
            {
                Item.Fields["RatingUserVote"].Value = value;
                RaisePropertyChanged(()=>ExpertsRating);
                DataManager.SaveItem(Item, collectionNames["collectionName"]);
                var serverConnection = new ServiceClient();
                serverConnection.SetUserVoteAsync(collectionNames["collectionName"], Item.ID,value);
            }
        }

    
        public ICommand RatingCommand
        {
            get
            {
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
            RequestNavigate<ExpertProfilePageViewModel>(new
                                                            {
                                                                expertId = Item.ID,
                                                                collectionName = collectionNames["collectionName"],
                                                                eventsCollectionName = collectionNames["eventsCollectionName"],
                                                                expertsGroups = collectionNames["expertsGroups"]
                                                            });
        }

        private void SerMessageCommandAction()
        {
            RequestNavigate<SendExpertMessageViewModel>(new
                                                            {
                                                                expertId = Item.ID.ToString(),
                                                                collectionName = collectionNames["collectionName"],
                                                                eventsCollectionName = collectionNames["eventsCollectionName"]
                                                            });

        }
    }
}
