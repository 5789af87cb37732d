/*
 * Sorts expert entities by their "LastName" value and splits them into alphabetical groups for a
 * grouped list. Each group is keyed by an upper-cased first letter, and names that are empty or
 * start with a non-letter are collected under "#". GetGroupedItems builds the groups, and
 * CreateNewGroupedListGroupeViewModel supplies a nested group type whose items are
 * ExpertInfoViewModel instances. A separate key string can be kept in GroupKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Nortaren.ViewModels.BasedViewModels;
using Nortaren.Mobile.Core.BL.Contracts;

namespace Nortaren.ViewModels.Experts
{
    public class ExpertsGroupedListViewModel : GroupedListViewModel<String, BusinessEntityBase, ExpertInfoViewModel>
    {
	    #region Fields

	    private string groupKey;

	    #endregion

        #region Constructors

        public ExpertsGroupedListViewModel(IEnumerable<BusinessEntityBase> experts) : base(experts)
        {
        }

        public ExpertsGroupedListViewModel(IEnumerable<BusinessEntityBase> experts, string groupKey) : base(experts)
        {
            this.groupKey = groupKey;
        }

        #endregion

        #region Interface

        public override string Title
        {
            get
            {
                return LocalizationStrings.ExpertsGroupedListViewModelTitle;
            }
        }

	    public string GroupKey
	    {
		    get
		    {
			    return this.groupKey;
		    }
		    set
		    {
			    this.groupKey = value;
		    }
	    }

	    #endregion

	    #region Overridden base ItemsSourceViewModel methods

        /// <summary>
        /// Grouping takes a single pass because of the sort. The sort is case-insensitive and
        /// ordinal, so equal initials such as "Adams" and "adler" end up next to each other and
        /// join the last group, while each new upper-cased initial opens a group. currentGroupKey
        /// starts as '#', so it never equals a letter initial.
        /// </summary>
        public override IEnumerable<IGrouping<String, BusinessEntityBase>> GetGroupedItems(IEnumerable<BusinessEntityBase> experts)
        {
            BusinessEntityBase[] sortedExperts = experts
				.OrderBy(o => o.GetValue<String>("LastName"),
					StringComparer.OrdinalIgnoreCase)
				.ToArray();
            Char currentGroupKey = '#';
            // The capacity is only a starting size of at most 8, and the list grows as groups are
            // added.
            List<Group<String, BusinessEntityBase>> groupedList =
                new List<Group<String, BusinessEntityBase>>(Math.Min(sortedExperts.Length, 8));

            // A "#" group is opened only when the first sorted name is empty or starts with a
            // non-letter; otherwise the list begins with a letter group.
            if (sortedExperts.Length > 0 && (String.IsNullOrEmpty(sortedExperts[0].GetValue<String>("LastName")) || !Char.IsLetter(sortedExperts[0].GetValue<String>("LastName")[0])))
            {
                groupedList.Add(new Group<String, BusinessEntityBase>(currentGroupKey.ToString(), Enumerable.Empty<BusinessEntityBase>()));
            }

            foreach (var expert in sortedExperts)
            {
                var value = expert.GetValue<String>("LastName");
                Char key = String.IsNullOrEmpty(value) ? '#' : value[0];
                // While only one group exists, any non-letter initial joins it. Trace for "",
                // "9x", "Adams", "adler", "Baker": the first two go to "#", "Adams" opens "A",
                // "adler" joins "A", and "Baker" opens "B".
                if (groupedList.Count == 1 && !Char.IsLetter(key) ||
                    Char.ToUpperInvariant(key) == currentGroupKey)
                {
                    groupedList[groupedList.Count - 1].Add(expert);
                    continue;
                }

                currentGroupKey = Char.ToUpperInvariant(key);
                groupedList.Add(new Group<String, BusinessEntityBase>(currentGroupKey.ToString(), Enumerable.Repeat(expert, 1)));
            }

            return groupedList;
        }

        protected override GroupedListGroupeViewModel<string, BusinessEntityBase, ExpertInfoViewModel> CreateNewGroupedListGroupeViewModel()
        {
            return new ExpertGrouppedListViewModel();
        }

	    #endregion

	    #region Nested Types

        private class ExpertGrouppedListViewModel : GroupedListGroupeViewModel<string, BusinessEntityBase, ExpertInfoViewModel>
        {
            protected override ExpertInfoViewModel CreateNewItemModel()
            {
                return new ExpertInfoViewModel();
            }
        }

	    #endregion
    }
}
