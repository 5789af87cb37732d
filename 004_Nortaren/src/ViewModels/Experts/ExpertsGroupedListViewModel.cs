/*
 * Splits one participation type's experts into alphabetical sections. GetGroupedItems, reached
 * through the GroupedListViewModel base, files each expert under the uppercase first letter of
 * LastName, or under "#" when the name is blank or starts with a non-letter. Sections are ordered
 * by that key, and experts within a section by LastName. GroupKey holds the type title the page
 * uses to find this group when searching.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cirrious.MvvmCross.Commands;

using Nortaren.Mobile.Core.BL.Contracts;

using Nortaren.Localization;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ViewModels.Experts
{
    public class ExpertsGroupedListViewModel : GroupedListViewModel<string, BusinessEntityBase, ExpertInfoViewModel>
    {
        /// <summary>
        /// This constructor leaves GroupKey null, so the page's title lookup during search cannot
        /// match this group.
        /// </summary>
        public ExpertsGroupedListViewModel(IEnumerable<BusinessEntityBase> experts, Dictionary<string, string> collectionNames)
            : base(experts, collectionNames) { }

        public ExpertsGroupedListViewModel(IEnumerable<BusinessEntityBase> experts, string groupKey, Dictionary<string, string> collectionNames)
            : base(experts, collectionNames)
        {
            GroupKey = groupKey;
        }

        public override string Title
        {
            get { return LocalizationStrings.ExpertsGroupedListViewModelTitle; }
        }

        private string groupKey;
        public string GroupKey
        {
            get { return groupKey; }
            set { groupKey = value; }
        }

        public override IEnumerable<IGrouping<string, BusinessEntityBase>> GetGroupedItems(IEnumerable<BusinessEntityBase> experts)
        {
            // For example, "smith" goes under "S", while "" or "1st" go under "#".
            var groupedExperts = experts.GroupBy(exp => {
                                                        var lastNameField = exp.Fields["LastName"].Value as string;
                                                        if (!string.IsNullOrWhiteSpace(lastNameField)
                                                            && Char.IsLetter(lastNameField.ToUpper()[0]))
                                                            return (lastNameField.ToUpper()[0]).ToString();
                                                        return "#";
                                                    } )
                                                .OrderBy(g => g.Key);
            var result = new List<IGrouping<string, BusinessEntityBase>>();

            foreach (var grouping in groupedExperts)
            {
                // Each section is rebuilt as a Group with the same key and its experts sorted by
                // LastName.
                result.Add(new Group<String, BusinessEntityBase>(grouping.Key, grouping.OrderBy(o => (string) o.Fields["LastName"].Value)));
            }

            return result;
        }
    }
}
