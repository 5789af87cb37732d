/*
 * Produces lists of entities ranked by their "Compatibility" value, with one list per group from
 * TypesTitles. GetItems filters and orders the entities using limits read from metadata.
 * OnItemsUpdated turns the resulting Items into lists keyed by group title, and
 * PopulateSelectedExpertGroup exposes one of them as the selected list. A refresh first runs with
 * the current values, then starts a CompatibilitiesManager update and refreshes again when that
 * update reports completion.
 */
using System.Collections.Generic;
using Android.Graphics;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core.BL.Contracts;
using System.Collections.ObjectModel;
using System;
using System.Globalization;
using Nortaren.Mobile.Core.DAL;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Experts;
using Cirrious.CrossCore;
using Nortaren.Converters;
using Nortaren.ViewModels.Appointments;

namespace Nortaren.ViewModels.Experts
{
    public class CompatibilitiesListPageViewModel : ExpertListPageViewModelBase
    {
        public Dictionary<string, ExpertsListViewModel> ParticipatsSortedByCompatibility { get; private set;}

		public ExpertsListViewModel SelectedParticipatsSortedByCompatibility { get; set;}

	    /// <summary>
	    /// Only a selected group whose list exists and holds zero items counts as empty; with no
	    /// selection the empty view stays hidden.
	    /// </summary>
	    public override bool IsEmptyVisible
	    {
	        get { return 
		           (SelectedParticipatsSortedByCompatibility != null) && 
				   (SelectedParticipatsSortedByCompatibility.Items != null) && 
				   (SelectedParticipatsSortedByCompatibility.Items.Count == 0);
	        }
	    }

		public void Init(string collectionName, string expertsGroups, string typeKey, bool isFavoritesView = false)
		{
			// The third argument joins the collection name with the favorites flag, so with
			// collection "X" the two views get "XTagsAndIsFavoriteTrue" and
			// "XTagsAndIsFavoriteFalse".
			this.Init(collectionName, expertsGroups, collectionName + "TagsAndIsFavorite" + isFavoritesView, typeKey, isFavoritesView);
			
            ParticipatsSortedByCompatibility = new Dictionary<string, ExpertsListViewModel>();
		}

	    public override void UpdateData()
	    {
            UpdateData(true);
		}

        protected override void UpdateSearchData(object timerState)
        {
            base.UpdateSearchData(timerState);

            RaisePropertyChanged(() => SelectedParticipatsSortedByCompatibility);
            RaisePropertyChanged(() => ParticipatsSortedByCompatibility);
        }

		protected override void ApplySearchFilterForGroup(IEnumerable<BusinessEntityBase> groupItems, string groupValue)
		{
			var filteredParticipants = groupItems.Select(item => new ExpertInfoViewModel(item));
			// Direct indexing requires groupValue to be a title added by OnItemsUpdated, and an
			// unknown title throws KeyNotFoundException. The list is replaced rather than edited.
			ParticipatsSortedByCompatibility[groupValue].Items = new ObservableCollection<ExpertInfoViewModel>(filteredParticipants);
		}


		protected override IEnumerable<BusinessEntityBase> GetItems()
		{
			double filterCompatibilityValue;
			string value = DataManager.GetItemValue<string>("Parameter", "FilterCompatibilityValue", "Metadata");
			// If the parameter is missing or unparsable, the threshold stays 0.
			double.TryParse(value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out filterCompatibilityValue);
			
		    IOrderedEnumerable<BusinessEntityBase> result = DataManager.GetItems(CollectionName).Where(o => o.GetValueOrDefault<double>("Compatibility") >= filterCompatibilityValue).OrderByDescending(o => o.GetValueOrDefault<double>("Compatibility"));

			var maxResults = DataManager.GetItemsWhere("Parameter", "FilterCompatibilityCount", "Metadata");
			if (maxResults.Any())
			{
				int filterCount;
				// A value that fails to parse leaves filterCount at 0, and Take(0) then empties
				// the result.
				int.TryParse(maxResults.First().Fields["Value"].Value.ToString(), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out filterCount);

				// Take returns a plain sequence, so the sort is applied again to get an
				// IOrderedEnumerable for ThenBy. Ties are cut by source order before names are
				// compared: with threshold 0.5, count 2 and values 0.9, 0.7, 0.7, 0.3, the 0.9
				// item and whichever 0.7 item came first are kept.
				result = result.Take(filterCount).OrderByDescending(o => o.GetValueOrDefault<double>("Compatibility"));
			}
			
			return result.ThenBy(o => (string)o.Fields["LastName"].Value).ThenBy(o => (string)o.Fields["FirstName"].Value);
		}
 
        protected override void OnItemsUpdated()
		{
			this.ParticipatsSortedByCompatibility = new Dictionary<string, ExpertsListViewModel>(this.TypesTitles.Count);
			lock (TypesTitles)
			{
                foreach (var group in TypesTitles)
				{
					IEnumerable<BusinessEntityBase> source;
					// KF_ALL takes every item, and other keys take the items whose Type equals the
					// key. Lists are keyed by title, so two groups with one title make Add throw.
					if (group.Key == "KF_ALL")
					{
						source = Items;
					}
					else
					{
                        source = Items.Where(o => (string)o.Fields["Type"].Value == group.Key);
					}
					ParticipatsSortedByCompatibility.Add(group.Value, new ExpertsListViewModel(source.ToArray()));
				}
			}
			OnUpdateCompleted();
            RaisePropertyChanged("ParticipatsSortedByCompatibility");
		}

		protected override void PopulateSelectedExpertGroup(string groupKey)
		{
			ExpertsListViewModel selectedExpertsGroup;
			// A missing key sets the selection to null.
			ParticipatsSortedByCompatibility.TryGetValue(groupKey, out selectedExpertsGroup);
			SelectedParticipatsSortedByCompatibility = selectedExpertsGroup;
			RaisePropertyChanged("SelectedParticipatsSortedByCompatibility");
		}

        private void UpdateData(bool requestCompatibilitiesUpdate)
		{
            ParseParticipationTypes();
			base.UpdateData();

            // The completion handler passes false, so the second refresh starts no further update
            // and the cycle ends after one round.
            if (requestCompatibilitiesUpdate)
            {
                var _updateCompatibilitiesTask = new CompatibilitiesManager();
                _updateCompatibilitiesTask.UpdateCompatibilitiesFinished += UpdateCompatibilitiesFinished;
                _updateCompatibilitiesTask.UpdateCompatibilitiesAsync(null);
            }
		}

        void UpdateCompatibilitiesFinished(object sender, EventArgs e)
        {
            ((CompatibilitiesManager)sender).UpdateCompatibilitiesFinished -= UpdateCompatibilitiesFinished;
            UpdateData(false);
        }
    }
}
