/*
 * Wraps a flat list of expert entities: the constructor hands them to the base FillList, and
 * IsVisibleEmpty is true exactly when the resulting Items collection has no entries.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Experts;

namespace Nortaren.ViewModels.Experts
{
    public class ExpertsListViewModel : BaseListViewModel<BusinessEntityBase, ExpertInfoViewModel>
    {
        public ExpertsListViewModel(IEnumerable<BusinessEntityBase> experts)
        {
            FillList(experts);
        }

        public bool IsVisibleEmpty
        {
            get
            {
                if (this.Items.Count > 0)
                    return false;

                return true;
            }
        }
    }
}
