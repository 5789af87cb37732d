/*
 * Shows the chat contacts as a single "Contacts" group and filters them by the search text.
 * Whenever the items change or a search update runs, SearchImplement rebuilds that group from the
 * matching items. It then raises change notifications for the group and for the empty-state flag.
 * The contact subclasses below swap in ContactModel rows, which open a conversation when tapped.
 */
using System.Collections.Generic;
using System.Linq;
using Nortaren.ViewModels.Chat.Business.Logic;
using Nortaren.ViewModels.Experts;

namespace Nortaren.ViewModels.Chat.UiController.ViewModels.Contacts
{
    [NortarenMenuIgnore]
    public class ContactsSearchViewModel : ExpertListPageViewModel
    {        
        public void Init()
        {            
            Init("Contacts", "", false);
        }

        protected override IEnumerable<Mobile.Core.BL.Contracts.BusinessEntityBase> GetItems()
        {
            var items = ContactsLogic.GetContactEntityCollection();
            return items;
        }

        protected override ExpertsGroupedListViewModel CreateGroupModel(IEnumerable<Mobile.Core.BL.Contracts.BusinessEntityBase> groupItems, string groupKey)
        {
            return new ContactsGroupedListViewModel(groupItems.ToArray(), groupKey);
        }

        /// <summary>
        /// A blank or whitespace-only search shows every item; otherwise ContainsSearchRequest
        /// decides each match. The whole group model is replaced rather than updated in place.
        /// </summary>
        void SearchImplement()
        {
            var filtered = string.IsNullOrWhiteSpace(SearchText) ? this.Items : this.Items.Where(o => ContainsSearchRequest(o, SearchText));
            
            SelectedParticipationGroup = CreateGroupModel(filtered, "Contacts");

            RaisePropertyChanged("SelectedParticipationGroup");
            RaisePropertyChanged("IsEmptyVisible");
        }

        /// <summary>
        /// Reapplies the current search so a freshly loaded item list is filtered by the text
        /// already entered.
        /// </summary>
        protected override void OnItemsUpdated()
        {
            SearchImplement();
        }

        protected override void UpdateSearchData(object timerState)
        {
            SearchImplement();
        }
    }

    /// <summary>
    /// Exists only to supply ContactsGroupViewModel, which in turn produces ContactModel rows.
    /// </summary>
    public class ContactsGroupedListViewModel : ExpertsGroupedListViewModel
    {
        public ContactsGroupedListViewModel(IEnumerable<Mobile.Core.BL.Contracts.BusinessEntityBase> experts, string groupKey)
            : base(experts, groupKey)
        {

        }

        protected override GroupedListGroupeViewModel<string, Mobile.Core.BL.Contracts.BusinessEntityBase, ExpertInfoViewModel> CreateNewGroupedListGroupeViewModel()
        {
            return new ContactsGroupViewModel();
        }
    }

    public class ContactsGroupViewModel :
        GroupedListGroupeViewModel<string, Mobile.Core.BL.Contracts.BusinessEntityBase, ExpertInfoViewModel>
    {
        protected override ExpertInfoViewModel CreateNewItemModel()
        {
            return new ContactModel();
        }
    }

    public class ContactModel : ExpertInfoViewModel
    {
		/// <summary>
		/// Cast directly, so an entity without a long ContactId field throws.
		/// </summary>
		public long ContactId
		{
			get { return (long)Item.Fields["ContactId"].Value; }
		}

		/// <summary>
		/// Contact rows show no photo and an empty subtitle.
		/// </summary>
		public override string ExpertsPhoto
		{
			get { return null; }
		}

 		public override string Subtitle
		{
			get { return ""; }
		}

        protected override void TapAction()
        {
            // Passes the contact id and collection read from the entity's fields as the
            // conversation's navigation parameters.
            ShowViewModel<Chat.UiController.ViewModels.Conversation.ConversationViewModel>(new {contactId = this.ContactId, contactCollection = (string)this.Item.Fields["ContactCollection"].Value});
        }
    }
}
