/*
 * Lists an event's comments from the "EventComments" collection, most voted first, and lets the
 * user toggle a vote on each one. UpdateQuestions syncs the collection through UpdateManager and
 * calls RefreshQuestions only when that sync succeeds. RefreshQuestions loads the event's items
 * from DataManager and fills the list. When there are items, it fetches fresh vote counts on a
 * background thread. Each QuestionInfoViewModel saves changed counts and vote state back through
 * DataManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.CrossCore;
using Nortaren.ApplicationObjects;
using Nortaren.Mobile.Core;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using Nortaren.ViewModels.BasedViewModels;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.ViewModels.Program.EventProfile
{
	public class QuestionsListViewModel : BaseListViewModel<BusinessEntityBase, QuestionInfoViewModel>
	{
		private const string CollectionName = "EventComments";

		/// <summary>
		/// Questions are available only when the current conference lists the EventComments
		/// collection among its entities.
		/// </summary>
		public static bool IsQuestionsSupported()
		{
			return EntitiesManager.CurrentConference.Entities.Contains(CollectionName);
		}

		/// <summary>
		/// Обновляет сообщения мероприятия и, при успешном обновлении, перезагружает список.
		/// </summary>
		/// <returns>Признак успешного обновления коллекции сообщений.</returns>
		public async Task<bool> UpdateQuestions(long eventId)
		{
			var result = await UpdateManager.UpdateCollectionAsync(CollectionName);
			if (result)
				await RefreshQuestions(eventId);
			return result;
		}

		public async Task RefreshQuestions(long eventId)
		{
			// Keeps the items whose Event field equals eventId and orders them by their stored
			// RatingVotesCount, highest first.
			var orderedEntities = DataManager.GetItemsWhere("Event", eventId, CollectionName).OrderByDescending(i => i.GetValue<int>("RatingVotesCount")).ToArray();
			FillList(orderedEntities);
			
			// The server is not queried when the list is empty.
			if (Items.Count > 0)//обновление статуса голосовалок
				await ThreadDispatcher.Value.RunOnBackgroundThread(UpdateLikes);
		}

		private async Task UpdateLikes()
		{
			try
			{
				var serviceClient = new ServiceClient();
				var votesCounts = await serviceClient.GetRatingVotesCountsAsync(CollectionName, Items.Select(i => i.Item.ID).ToList());
				int userVote;
				var votesCountsDictionary = votesCounts;
				foreach (var questionInfoViewModel in Items)
				{
					// Items that are missing from the server result keep their current count.
					if (votesCountsDictionary.TryGetValue(questionInfoViewModel.Item.ID, out userVote))
						questionInfoViewModel.RatingVotesCount = userVote;
				}
				// New counts can change the order, so the list is sorted again after they are
				// applied.
				ItemsSortDescending(o => o.Item.GetValue<int>("RatingVotesCount"));
			}
			catch (Exception ex)
			{
				// Any failure in the request or in the updates is logged and swallowed, so the
				// list keeps its local counts and order.
				Logger.Instance.Log(ex);
			}
		}

		public QuestionsListViewModel()
		{
		}
	}

	public class QuestionInfoViewModel : ListItemViewModel<BusinessEntityBase>
	{
		public int RatingVotesCount
		{
			get { return Item.GetValueOrDefault<int>("RatingVotesCount"); }
			set
			{
				var ratingVotesCount = 0;
				// The setter saves and notifies only when the field is absent or differs. For
				// example, a stored 5 with a server value of 5 causes no save.
				if (!Item.TryGetValue("RatingVotesCount", out ratingVotesCount) || ratingVotesCount != value)
				{
					Item.Fields["RatingVotesCount"].Value = value;

					DataManager.SaveItem(Item, Item.CollectionName);
					RaisePropertyChanged("RatingVotesCount");
				}
			}
		}

		public string Message
		{
			get { return Item.GetValue<string>("MessageText").Trim(); }
		}

		public string Author
		{
			get
			{
				var authorName = Item.GetValue<string>("Author").Trim();
				// A blank or whitespace author falls back to the localized anonymous label.
				return !string.IsNullOrWhiteSpace(authorName) ? authorName : LocalizationStrings.SendExpertMessageViewModelAnonymously;
			}
		}
		public bool IsLiked
		{
			get { return Item.Fields.Contains("RatingUserVote") && Item.Fields["RatingUserVote"].Value != null && !Item.Fields["RatingUserVote"].Value.Equals(0.0d); }
		}

		public double Rating
		{
			get 
			{
				if (Item.Fields.Contains("RatingUserVote")
					&& Item.Fields["RatingUserVote"].Value != null
					&& !Item.Fields["RatingUserVote"].Value.Equals(0)
					&& double.Parse(Item.Fields["RatingUserVote"].Value.ToString()) > 0)
					return (double)Item.Fields["RatingUserVote"].Value;
				else return 0; 
			}
			set
			{
				// Does nothing for items without a RatingUserVote field. Otherwise it saves
				// locally, records the vote through VotesManager and refreshes both Rating and
				// IsLiked.
				if (Item.Fields.Contains("RatingUserVote"))
				{
					Item.Fields["RatingUserVote"].Value = value;
					DataManager.SaveItem(Item, Item.CollectionName);
					VotesManager.SetVote(Item.CollectionName, Item.ID, value);
					RaisePropertyChanged(() => Rating);
					RaisePropertyChanged(() => IsLiked);
				}
			}
		}

		public ICommand RatingCommand
		{
			get
			{
				// The string parameter is not used. Each read of the property builds a new
				// command.
				return new MvxCommand<string>((id =>
				{
					// Example: with Rating 0 and a count of 4, a tap gives Rating 1 and a count of
					// 5. The next tap gives Rating 0 and a count of 4. The clamps keep the count
					// at least 1 after a like and at least 0 after an unlike. Every count
					// assignment goes through the saving setter.
					if (Rating == 0)
					{
						Rating = 1;
		
						RatingVotesCount += 1;
						if (RatingVotesCount < 1)
							RatingVotesCount = 1;
					}
					else
					{
						Rating = 0;

						RatingVotesCount -= 1;
						if (RatingVotesCount < 0)
							RatingVotesCount = 0;
					}
					var favoritesManager = Mvx.Resolve<IFavoritesManager>();
					favoritesManager.ChangeFaveState(Item, Item.CollectionName);
					
				}));
			}
		}

		public QuestionInfoViewModel()
		{
		}

		public QuestionInfoViewModel(BusinessEntityBase item)
		{
			Item = item;
		}

		#region Overrides of ListItemViewModel<BusinessEntityBase>

		/// <summary>
		/// Метод обработки события выбора элемента списка.
		/// </summary>
		protected override void TapAction()
		{
		}

		#endregion
	}
}
