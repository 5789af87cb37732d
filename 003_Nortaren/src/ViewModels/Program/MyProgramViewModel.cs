/*
 * Lists the user's favorite events, loading them once when constructed.
 */
using System.Linq;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Program.EventProfile;
using System.Collections.ObjectModel;

namespace Nortaren.ViewModels.Program
{
    public class MyProgramViewModel : BaseListViewModel<BusinessEntityBase, EventInfoViewModel>
    {
        public MyProgramViewModel()
        {
            var result = DataManager.GetFavorites("Events");
            // Each favorite is wrapped in an EventInfoViewModel, kept in the order returned.
            Items = new ObservableCollection<EventInfoViewModel>(
                result.Select(
                    ev =>
                    new EventInfoViewModel()
                    {
                        Item = ev
                    }));
        }
    }
}
