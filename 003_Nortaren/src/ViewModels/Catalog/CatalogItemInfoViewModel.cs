/*
 * Presents one catalog entry, from the data layer, as a bindable list row and profile header. It
 * covers rating and like state, photo and text visibility, scheme navigation and what a tap opens.
 * The constructor or Init sets Item and looks up the scheme info page. SetParameters must supply
 * the display parameters before any visibility property or TapAction is read, because they
 * dereference them. Rating changes are written back through DataManager and VotesManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Converters;
using Nortaren.Helpers;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Droid.Views;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.ViewModels.Files;
using Nortaren.ViewModels.Helpers;
using Nortaren.ViewModels.Scheme;

namespace Nortaren.ViewModels.Catalog
{
	public class CatalogItemInfoViewModel : ListItemViewModel<BusinessEntityBase>
	{
		/// <summary>
		/// Fields shown only on the profile page; if any of them holds a non-empty string, a tap
		/// opens the profile.
		/// </summary>
		readonly string[] profileOnlyFields = new[]
		{
			"Description",
			"Urls",
			"Participants"
		};

		/// <summary>
		/// Null until SetParameters is called; the constructors do not set it.
		/// </summary>
		CatalogItemInfoParameters parameters;
		private bool showHeaderImage;

		public CatalogItemInfoViewModel()
		{}

		public CatalogItemInfoViewModel(BusinessEntityBase currentCatalogItem, bool showHeaderImage = true)
		{
			Init(currentCatalogItem);
			this.showHeaderImage = showHeaderImage;
		}

		public void Init(BusinessEntityBase currentCatalogItem)
		{
			Item = currentCatalogItem;
			GetSchemeInfoPageId();
			RaisePropertyChanged(() => SchemeInfoPageId);
		}

		public string SchemeInfoPageId { get; private set; }

		public MvxCommand GoSchemeCommand
		{
			get { return new MvxCommand(() => ShowViewModel<SchemeViewModel>(new { collectionName = Item.CollectionName, infoPageCollectionName = "InfoPages", infoPageId = SchemeInfoPageId, isCatalogView = true, selectedItemId = Item.ID })); }
		}

		public double CatalogItemRating
		{
			get
			{
				// Missing, null or zero votes all read as 0, so the rating control shows no vote.
				if (!Item.Fields.Contains("RatingUserVote") || Item.Fields["RatingUserVote"].Value == null || Item.Fields["RatingUserVote"].Value.Equals(0))
				{
					return 0;
				}
				return (double)Item.Fields["RatingUserVote"].Value;
			}
			set
			{
				// Items whose collection has no RatingUserVote field ignore the rating silently.
				if (!Item.Fields.Contains("RatingUserVote")) return;

				Item.Fields["RatingUserVote"].Value = value;
				// The item is saved before the vote is recorded, and IsLiked and LikeButtonText
				// are refreshed because both derive from the same field.
				DataManager.SaveItem(Item);
				VotesManager.SetVote(Item.CollectionName, Item.ID, value);
				RaisePropertyChanged(() => CatalogItemRating);
				RaisePropertyChanged(() => IsLiked);
				RaisePropertyChanged(() => LikeButtonText);
			}
		}

		public ICommand RatingCommand
		{
			get
			{
				return new MvxCommand<double>((rating) => { CatalogItemRating = rating; });
			}
		}

		public int RatingVotesCount
		{
			get
			{
				return Item.GetValueOrDefault<int>("RatingVotesCount");
			}
			set
			{
				if (Item.Fields.Contains("RatingVotesCount"))
				{
					Item.Fields["RatingVotesCount"].Value = value;
					RaisePropertyChanged(() => RatingVotesCount);
					RaisePropertyChanged("ShareButtonText");
				}
			}
		}

		public bool IsLiked
		{
			get
			{
				return Item.GetValueOrDefault<double>("RatingUserVote") != 0;
			}
		}

		public string LikeButtonText
		{
			get
			{
				return Item.GetValueOrDefault<double>("RatingUserVote").ToString();
			}
		}

		public bool IsVisibilityLikeOrSchemeButton { get { return IsVisibilityLikeButton || IsVisibilitySchemeButton; } }

		public bool IsVisibilityLikeButton { get { return parameters.ShowFavoriteButton; } }

		public bool IsVisibilitySchemeButton { get { return parameters.ShowSchemeButton; } }

		public bool IsPhotoVisible
		{
			get
			{
				// A list image height of 0 means the list row has no photo.
				if (parameters.ImageHeightInList != 0) return true;
				return false;
			}
		}

		public virtual string Photo
		{
			get
			{
				if (Item != null)
				{
					// A null Photo value formats to an empty string rather than null.
					var photo = string.Format("{0}", Item.Fields["Photo"].Value);
					return photo;
				}
				return null;
			}
		}

		public virtual string ResizedPhoto
		{
			get
			{
				if (Item != null && Item.Fields.Contains("Photo"))
				{
					var photo = string.Format("{0}", Item.Fields["Photo"].Value);
					var height = ScreenHelper.ConvertDPIToPixels(PhotoMaxHeight);
					// The server receives the dp height from PhotoMaxHeight and the URL-encoded
					// photo path; for example, height 120 and photo "a b.jpg" give base +
					// "/MobilePhotos/Image.jpg?height=120&file=a+b.jpg".
					var resizedPhoto = (System.Environment.GetEnvironmentVariable("NORTAREN_MEDIA_URL") ?? "http://photos.example") + "/MobilePhotos/Image.jpg?height=" + PhotoMaxHeight + "&file=" + System.Web.HttpUtility.UrlEncode(photo);
					return resizedPhoto;
				}
				return null;
			}
		}

		public bool IsTitleVisible
		{
			get
			{
				// The title is shown only when it is not hidden, when no list photo takes its
				// place, and when it has a value.
				if (!parameters.IsTitleNoVisibleInList && !IsPhotoVisible && (Item.Fields["Title"].Value != null))
					return true;
				return false;
			}
		}

		public bool IsSubtitleVisible
		{
			get
			{
				if (!IsPhotoVisible) return true;
				return false;
			}
		}

		public bool IsSubtitleVisibleInProfile
		{
			get
			{
				return !string.IsNullOrWhiteSpace((string)Item.Fields["Subtitle"].Value);

			}
		}

		public bool IsPhotoVisibleInProfile
		{
			get
			{
				// The header image also requires the showHeaderImage flag, which the profile page
				// clears when opened from a photo gallery list.
				return !string.IsNullOrWhiteSpace((string)Item.Fields["Photo"].Value) && showHeaderImage;

			}
		}

		public int PhotoMaxHeight
		{
			get { return parameters.ImageHeightInList; }
		}

		public bool IsPhotoGallery
		{
			get { return parameters.IsPhotoGallery; }
		}

		public string CatalogItemDescription
		{
			get
			{
				return HtmlConverter.BuildHtml((string)Item.Fields["Description"].Value);
			}
		}


		public bool IsCatalogItemDescriptionVisible
		{
			get
			{
				return !String.IsNullOrWhiteSpace((string)Item.Fields["Description"].Value);
			}
		}

		public void SetParameters(CatalogItemInfoParameters parameters)
		{
			this.parameters = parameters;
		}

		public bool CanZoom
		{
			get { return false; }
		}

		private void GetSchemeInfoPageId()
		{
			if (Item != null)
			{
				// The metadata value holds lines of the form "CollectionName PageId"; for
				// "Exhibitors 42\nHalls 7", an item in collection Halls gets SchemeInfoPageId "7".
				var schemeInfoPages = DataManager.GetItemValue<string>("Parameter", "CatalogCollectionNamesInfoPageIds", "Metadata");
				if (schemeInfoPages == null)
					return;
				// Lines without exactly one space-separated pair are skipped. A duplicated
				// collection name makes ToDictionary throw.
				var kVs = schemeInfoPages
				.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => s.Split(' '))
				.Where(kV => kV.Count() == 2)
				.ToDictionary(kV => kV[0], kV => kV[1]);
				SchemeInfoPageId = kVs.ContainsKey(Item.CollectionName) ? kVs[Item.CollectionName] : null;
			}
		}

		protected override void TapAction()
		{
			if (string.IsNullOrEmpty(Item.GetValueOrDefault<string>("Url")))
			{
				// An item counts as a group, and opens its profile, if it has buttons, an unseen
				// photo, profile-only content or child items; the checks run cheapest first, and
				// the child query runs last.
				bool IsGroup = parameters.ShowSchemeButton || parameters.ShowFavoriteButton;
				if (!IsGroup)
				{
					// With no list image, a photo can only be seen on the profile page.
					if (parameters.ImageHeightInList == 0 && !string.IsNullOrEmpty(Item.GetValueOrDefault<string>("Photo")))
						IsGroup = true;
					else
						foreach (var fieldName in profileOnlyFields)
						{
							if (Item.Fields.Contains(fieldName) && !string.IsNullOrEmpty((string)Item.Fields[fieldName].Value))
							{
								IsGroup = true;
								break;
							}
						}
					if (!IsGroup)
						IsGroup = DataManager.GetItemsWhere("ParentId", Item.ID, Item.CollectionName).Any();
				}

				// The profile gets isPhotoGallery forced false and hides its header image when the
				// list is a gallery.
				if (IsGroup)
					ShowViewModel<CatalogItemProfilePageViewModel>(new { id = Item.ID, collectionName = Item.CollectionName, isTitleNoVisibleInList = parameters.IsTitleNoVisibleInList, imageHeightInList = parameters.ImageHeightInList, showFavBtn = parameters.ShowFavoriteButton, showSchemeBtn = parameters.ShowSchemeButton, isPhotoGallery = false, showHeaderImage = !parameters.IsPhotoGallery });
				else if ((long)Item.Fields["ParentId"].Value != 0)
				{
					// A leaf item with a parent opens a gallery of its siblings' photos, ordered
					// by SortIndex and then Title, starting at its own photo. A leaf item without
					// a parent does nothing.
					var photos = DataManager.GetItemsWhere("ParentId", Item.GetValue<long>("ParentId"), Item.CollectionName).Where(o => !string.IsNullOrEmpty((string)o.Fields["Photo"].Value)).OrderBy(o => (int)o.Fields["SortIndex"].Value).ThenBy(o2 => (string)o2.Fields["Title"].Value).Select(o => (string)o.Fields["Photo"].Value).ToList();
					// The list is stored through NavigationServiceExtender and only its key is
					// passed, since navigation parameters carry simple values.
					ShowViewModel<PhotoGalleryViewModel>(new { photoLinksKey = NavigationServiceExtender.PutObject(photos), startFrom = Item.GetValue<string>("Photo") });
				}
			}
			else
			{
				var url = Item.GetValue<string>("Url");

				//если внутренняя ссылка
				var handled = ApplicationUriHelper.OpenApplicationUrl(url);
				if (handled)
					return;

				// The web browser plugin is loaded before IMvxWebBrowserTask is resolved from the
				// container.
				Cirrious.MvvmCross.Plugins.WebBrowser.PluginLoader.Instance.EnsureLoaded();
				var task = Mvx.Resolve<IMvxWebBrowserTask>();
				var fieldUrl = (string)Item.Fields["Url"].Value;
				task.ShowWebPage(fieldUrl);
			}
		}

		public override string ToString()
		{
			return Item.GetValue<string>("Title");
		}
	}
}
