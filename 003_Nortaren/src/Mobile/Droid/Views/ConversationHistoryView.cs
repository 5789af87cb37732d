/*
 * Shows the conversation history list and keeps its read state up to date while the view is
 * started. Between OnStart and OnStop, the view listens to the static
 * MessagesLogic.MessageReceived event. On each received message, it raises a change for
 * AllMessagesIsRead on every history item, so the bindings re-read that flag.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Nortaren.ViewModels.Chat.Business.Logic;
using Nortaren.ViewModels.Chat.DataContracts;
using Nortaren.ViewModels.Chat.UiController.ViewModels.History;
using Nortaren.ViewModels.Chat.ViewModels.History;

namespace Nortaren.Mobile.Droid.Views
{
    public class ConversationHistoryView : BaseView<ConversationHistoryViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, null, savedInstanceState);

            return this.BindingInflate(Resource.Layout.ConversationHistoryView, null);
        }

        public override void OnStart()
        {
            base.OnStart();
            // The event is static, so this subscription must be paired with the removal in OnStop;
            // otherwise the handler keeps the view referenced and runs again after the view is
            // gone.
            MessagesLogic.MessageReceived += MessageReceived;
            ViewModel.UpdateData();
        }

        public override void OnStop()
        {
            base.OnStop();
            MessagesLogic.MessageReceived -= MessageReceived;
        }

        private void MessageReceived(object sender, MessageEventArgs e)
        {
            // The null checks guard against a message arriving before the view model or its
            // HistoryItems exist.
            if (ViewModel != null && ViewModel.HistoryItems != null)
            {
                foreach (var item in ViewModel.HistoryItems)
                {
                    // No value is changed here; the notification only makes each item's bindings
                    // fetch AllMessagesIsRead again.
                    item.RaisePropertyChanged("AllMessagesIsRead");
                }
            }
        }
    }
}
