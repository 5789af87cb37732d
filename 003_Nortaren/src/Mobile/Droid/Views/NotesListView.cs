/*
 * Fragment screen for the notes list that, whenever the nested items view model raises Items,
 * gives every item a delete command that deletes it, reloads the list and then runs either
 * PrepareDeleting or FinishDeleting depending on whether deletion mode is still on.
 */
using System.ComponentModel;
using System.Linq;

using Cirrious.MvvmCross.Binding.Droid.BindingContext;

using Nortaren.ViewModels.Notes;

namespace Nortaren.Mobile.Droid.Views
{
    public class NotesListView : BaseView<NotesListViewModel>
    {
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);
            SetHeaderContent(Resource.Layout.notes_list_header);

            // Removing before adding keeps one handler on ItemsViewModel when the view is created
            // again.
            ViewModel.ItemsViewModel.PropertyChanged -= ViewModelPropertyChanged;
            ViewModel.ItemsViewModel.PropertyChanged += ViewModelPropertyChanged;

            return this.BindingInflate(Resource.Layout.notes_list_view, null);
        }
        public NotesListView(){}

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Items")
            {
                // При обновлении контента мы присваиваем каждому элементу списка свойство DeleteCommand.

                if(!ViewModel.ItemsViewModel.Items.Any())
                {
                    // With no items left there is nothing to delete, so deletion mode is switched
                    // off.
                    ViewModel.IsDeleting = false;
                }

                foreach (var item in ViewModel.ItemsViewModel.Items)
                {
                    // Commands are rebuilt on every Items notification, so items in a newly
                    // assigned collection get one too.
                    item.DeleteCommand = new Cirrious.MvvmCross.ViewModels.MvxCommand(() =>
                            {
                                item.Delete();
                                ViewModel.UpdateData();
                                // IsDeleting is read after UpdateData, so the command chosen
                                // reflects the state after the reload.
                                if (ViewModel.IsDeleting)
                                {
                                    ViewModel.PrepareDeleting.Execute(null);
                                }
                                else
                                {
                                    ViewModel.FinishDeleting.Execute(null);
                                }
                            }
                        );
                }
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel.UpdateData();
        }
    }
}
