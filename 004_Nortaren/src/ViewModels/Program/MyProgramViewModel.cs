/*
 * Builds Items once, in the constructor, from the favorites of the collection named Events,
 * wrapping each favorite in an EventInfoViewModel with its Item set.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Program.EventProfile;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ViewModels.Program
{
    public class MyProgramViewModel : BaseListViewModel<Mobile.Core.BL.Contracts.BusinessEntityBase, EventInfoViewModel>
    {
        public MyProgramViewModel()
        {
            var myFavorites = DataManager.GetFavorites("Events");
            Items = new ObservableCollection<EventInfoViewModel>(

                from ev in myFavorites
                select new EventInfoViewModel { Item = ev });
        }
    }
}
