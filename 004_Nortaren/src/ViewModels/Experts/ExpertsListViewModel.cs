/*
 * Wraps each expert in an ExpertInfoViewModel through the base class's FillList, passing along the
 * collection names those items use for saving and navigation.
 */
using System.Collections.Generic;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ViewModels.Experts
{
    public class ExpertsListViewModel : BaseListViewModel<BusinessEntityBase, ExpertInfoViewModel>
    {
        public ExpertsListViewModel() { }

        public ExpertsListViewModel(IEnumerable<BusinessEntityBase> experts, Dictionary<string, string> collectionNames)
        {
            FillList(experts, collectionNames);
        }
    }
}
