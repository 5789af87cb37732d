/*
 * List item for choosing an area: its AreaInfoViewModel base wraps a business entity, and a tap
 * hands the item itself to the action the owning list supplied at construction.
 */
using System;
using Cirrious.MvvmCross;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore.Core;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Areas;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Helpers;

namespace Nortaren.ViewModels.Appointments
{
	public class AreaChooserListItemViewModel : AreaInfoViewModel
	{
		Action<AreaChooserListItemViewModel> tapAction = null;

		public AreaChooserListItemViewModel (BusinessEntityBase item, Action<AreaChooserListItemViewModel> tapAction):base (item)
		{
			this.tapAction = tapAction;
		}


		protected override void TapAction ()
		{
			this.tapAction.Invoke (this);
		}
	}
}
