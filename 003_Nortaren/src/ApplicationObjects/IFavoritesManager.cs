using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;

namespace Nortaren.ApplicationObjects
{
    /// <summary>
    /// Менеджер избранного
    /// </summary>
    public interface IFavoritesManager
    {
        void ChangeFaveState<T>(ListItemViewModel<T> item, string internalCollectionName)
            where T : BusinessEntityBase;
        void ChangeFaveState(BusinessEntityBase item, string internalCollectionName);
        
        /// <summary>
        /// Меняет состояние настройки будильников
        /// </summary>
        /// <param name="newState">будильники установлены</param>
        void ChangeAlarmsSettins(bool newState);
    }
}
