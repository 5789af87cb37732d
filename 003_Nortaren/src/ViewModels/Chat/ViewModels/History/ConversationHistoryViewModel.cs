/*
 * Keeps a list of conversation history entries for a chat screen, each pairing a contact with a
 * last message. UpdateData loads the whole list from HistoryLogic. Two static message events then
 * keep it current: a received or updated message for the current user adds or refreshes the
 * sender's entry, and a message the current user sends adds or refreshes the recipient's entry.
 * Both events go through AddContactIfNeededForMessage, which edits the list on the main thread.
 * Events that arrive before the first UpdateData are ignored.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;

using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Chat.BusinessLogic;
using Nortaren.ViewModels.Chat.Business.Logic;
using Nortaren.ViewModels.Chat.DAL;
using Nortaren.ViewModels.Chat.DataContracts;
using Nortaren.ViewModels.Chat.UiController.ViewModels.History.DataModel;

#endregion

namespace Nortaren.ViewModels.Chat.ViewModels.History
{
	public class ConversationHistoryViewModel : BasePageViewModel
	{
		#region Fields

		private IList<ConversationHistoryItemModel> _HistoryItems;

		private IMvxMainThreadDispatcher _UiThreadDispatcher;

		#endregion

		#region Constructors

		public ConversationHistoryViewModel()
		{
			// Both handlers are attached as soon as the view model is built, but they do nothing
			// until HistoryItems has been loaded.
			MessageProcessingQueueLogic.MessageProcessed +=
				new WeakEventHandler<MessageProcessedResultEventArgs>(MessageProcessingQueueLogic_MessageProcessed).Handler;

			MessagesDao.MessagesUpdated += new WeakEventHandler<MessageEventArgs>(MessagesLogic_MessageReceivedOrUpdated).Handler;
		}

		#endregion

		#region Properties

		public override string Title
		{
			get { return LocalizationStrings.ConversationHistoryViewModelTitle; }
		}

		public IList<ConversationHistoryItemModel> HistoryItems
		{
			get { return _HistoryItems; }
			private set
			{
				if (_HistoryItems == value)
				{
					return;
				}

				_HistoryItems = value;
				RaisePropertyChanged("HistoryItems");
				// IsConversationHistoryEmpty is computed from HistoryItems, so bindings must be
				// told it may have changed too.
				RaisePropertyChanged(() => IsConversationHistoryEmpty);
			}
		}

		public bool IsConversationHistoryEmpty
		{
			get { return HistoryItems == null || HistoryItems.Count == 0; }
		}

		public bool IsScreenActive { get; set; }

		public IMvxMainThreadDispatcher UiThreadDispatcher
		{
			get
			{
				if (_UiThreadDispatcher == null)
				{
					// The dispatcher is resolved from the Mvx container on first use and then
					// cached.
					_UiThreadDispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();
				}

				return _UiThreadDispatcher;
			}
		}

		#endregion

		#region Methods

		public void Init()
		{
		}

		public void Destroy()
		{
			IsScreenActive = false;
		}

		#endregion

		#region Events

		private void MessagesLogic_MessageReceivedOrUpdated(object sender, MessageEventArgs e)
		{
			if (HistoryItems == null)
			{
				return;
			}

			// A null message triggers a full reload instead of a single-contact update.
			if (e.Message == null)
			{
				UpdateData();
			}
			else
			{
				// Only messages addressed to the current user affect the list, and the entry added
				// or refreshed is the sender's.
				if (!AuthenticationManager.CheckUserIsCurrent(e.Message.RecipientId, e.Message.RecipientCollection))
				{
					return;
				}

				AddContactIfNeededForMessage(e.Message, e.Message.SenderId, e.Message.SenderCollection);
			}
		}

		private void MessageProcessingQueueLogic_MessageProcessed(object sender, MessageProcessedResultEventArgs e)
		{
			// Only messages the current user sent add or refresh the recipient's entry. Other
			// actions and other senders are ignored.
			if (e.Action == MessageProcessingAction.Send && e.Message != null &&
				AuthenticationManager.CheckUserIsCurrent(e.Message.SenderId, e.Message.SenderCollection))
			{
				AddContactIfNeededForMessage(e.Message, e.Message.RecipientId, e.Message.RecipientCollection);
			}
		}

		#endregion

		#region Overrides of BasePageViewModel

		public override void UpdateData()
		{
			base.UpdateData();

			var data = HistoryLogic.GetHistory().ToList();

			// The setter raises change notifications only when the reference changes. A new
			// collection is created here on every reload, so a reload always notifies.
			HistoryItems =
				new ObservableCollection<ConversationHistoryItemModel>(data.Select(x => CreateDataModel(x)));
		}

		#endregion

		private void AddContactIfNeededForMessage(Message message, long contactId, string contactCollection)
		{
			if (HistoryItems == null)
			{
				return;
			}

			Contact targetContact;

			lock (HistoryItems)
			{
				// The contact is first looked up among the existing entries. If it is not there,
				// it is loaded through ContactsLogic.
				targetContact = HistoryItems.Select(x => x.Contact).FirstOrDefault(x => x.ContactId == contactId);

				if (targetContact == null)
				{
					targetContact = ContactsLogic.GetContact(contactId, contactCollection);
				}
			}

			UiThreadDispatcher.RequestMainThreadAction(
				() =>
					{
						lock (HistoryItems)
						{
							// The entry is looked up again on the main thread, because the list
							// may have changed since the first lookup.
							var item = HistoryItems.FirstOrDefault(x => x.Contact.ContactId == contactId);

							if (item == null)
							{
								if (targetContact == null)
								{
									// Throws if the contact has no entry and could not be loaded
									// either.
									throw new InvalidOperationException();
								}

								var o = CreateDataModel(targetContact, message);
								o.LastMessageText.Contains("fifuif");
								// The new entry goes at index 0, so it appears at the top of the
								// list.
								HistoryItems.Insert(0, o);
								RaisePropertyChanged(() => HistoryItems);
								RaisePropertyChanged(() => IsConversationHistoryEmpty);
							}
							else
							{
								// A message replaces the last message only if it is not older. For
								// example, if the entry's last message is at 10:00, a 09:59
								// message leaves it unchanged, but the indicator is still
								// refreshed.
								if (message.Date >= item.LastMessage.Date)
								{
									item.LastMessage = message;
								}

								item.UpdateIndicator();
							}
						}
					});
		}

		private ConversationHistoryItemModel CreateDataModel(DataContracts.ContactDetailed dataContract)
		{
			return CreateDataModel(dataContract.Contact, dataContract.LastMessage);
		}

		private ConversationHistoryItemModel CreateDataModel(Contact contact, Message lastMessage)
		{
			var result = new ConversationHistoryItemModel(contact, lastMessage);

			return result;
		}
	}
}
