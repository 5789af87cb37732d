/*
 * Adds strings used only by the Android views to the shared texts, all reached through a single
 * lazily created instance. Its SetStringsLanguage override first runs the base version, which
 * records LanguageName and fills the shared texts. It then assigns the Android texts for the same
 * code in one switch. Both branches assign the same properties, so moving between "ru" and "en"
 * replaces all of them, while any other code leaves both the shared and the Android texts as they
 * were. Until a language is set, every text here is null.
 */
using Nortaren.Localization;

namespace Nortaren.Mobile.Droid.Localization
{
    /// <summary>
    /// The private constructor means the only way to get an object is through Instance.
    /// </summary>
    public class ViewLocalizationStrings : ViewLocalizationBase
    {
        /// <summary>
        /// The backing field for Instance, null until the first read.
        /// </summary>
        private static ViewLocalizationStrings instance;

        private ViewLocalizationStrings()
        {
        }

        /// <summary>
        /// The first read creates the object and every later read returns that same object. A
        /// language set once is therefore seen by every caller that reads Instance.
        /// </summary>
        public static ViewLocalizationStrings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ViewLocalizationStrings();
                }
                return instance;
            }
        }

        #region Android.Localization.ILokalizationStrings implementation

        /// <summary>
        /// All Android-only texts have public setters, so a caller can replace a single text after
        /// SetStringsLanguage. A later call with "ru" or "en" overwrites it again.
        /// </summary>
        public string AskQuestionPageDone { get; set; }

		public string AskQuestionPageFullName { get; set; }

		public string AskQuestionPageEmail { get; set; }

		public string AskQuestionButtonText { get; set; }

        /// <summary>
        /// A two-line message in both languages, split by "\n".
        /// </summary>
        public string Android2UnsupportedFuture { get; set; }

        public string SearchPlaceholder { get; set; }

        #region MyWebViewClient implementation
        public string MyWebViewErrorLoading { get; set; }
        #endregion
        #region EventListView implementation
        /// <summary>
        /// Hold the two list titles, the full agenda and the favorites; the English agenda title is
        /// "Agenda".
        /// </summary>
        public string EventListViewProgram { get; set; }

        public string EventListViewFavorite { get; set; }
        #endregion
        #region FilterDialogPopup
        /// <summary>
        /// The confirm and clear captions of the filter dialog; English uses "OK" for confirm.
        /// </summary>
        public string FilterDialogPopupTake { get; set; }
        public string FilterDialogPopupClear { get; set; }
        #endregion
        #region TextViewPlusLike
        public string TextViewPlusLikeTextLike { get; set; }

        public string TextViewPlusLikeTextUnLike { get; set; }
        #endregion
        #region ExpertInfoControl
        public string ExpertInfoControlLike { get; set; }
        #endregion
        #region SendQuestionPage

        public string SendExpertMessagePageDone { get; set; }

        public string SendExpertMessagePageLastName { get; set; }

        public string SendExpertMessagePageEmail { get; set; }

        public string SendExpertMessagePageQuestion { get; set;}
        #endregion

        #region ExpertsListView

        /// <summary>
        /// Has the same wording as CatalogListViewEmpty and NewsListViewEmpty in both languages.
        /// </summary>
        public string ExpertsListViewEmpty { get; set;}

        /// <summary>
        /// The two compatibility texts cover the empty list and the filled list; the empty one
        /// contains a blank line ("\n\n").
        /// </summary>
        public string ExpertsCompatibilitiesListViewEmpty { get; set; }

        public string ExpertsCompatibilitiesListViewNoEmpty { get; set; }

        #endregion
        #region CatalogListView

        public string CatalogListViewEmpty  { get; set;}
        #endregion

        #region SendNewsButtonTextEnabledConverter

        /// <summary>
        /// Going by the assigned values, this property holds the idle label ("Send") and
        /// SendNewsButtonTextEnabledConverterClassSend holds the in-progress label ("Sending...").
        /// </summary>
        public string SendNewsButtonTextEnabledConverterClassSending { get; set; }

        public string SendNewsButtonTextEnabledConverterClassSend { get; set; }
        #endregion
        #region LoadingStatusNotificator
        /// <summary>
        /// LoadingText ends with an ellipsis and LoadingDataText does not; in English they read
        /// "Updating..." and "Updating".
        /// </summary>
        public string LoadingStatusNotificatorLoadingText { get; set; }

        public string LoadingStatusNotificatorLoadingDataText { get; set; }
        #endregion
        #region PullToRefreshHeader

        public string PullToRefreshHeaderText { get; set; }
        #endregion
        #region SendNewsPage

        /// <summary>
        /// SendNewsPage has first-name and last-name fields, while SendExpertMessagePage has only a
        /// last name plus email and question.
        /// </summary>
        public string SendNewsPageFirstName { get; set; }

        public string SendNewsPageLastName { get; set; }

        public string SendNewsPageComment { get; set; }
        #endregion

        #region CameraLinearLayout

        public string CameraLinearLayoutPhoto { get; set; }

        public string CameraLinearLayoutGallery { get; set; }
        #endregion

        #region PullToRefreshBinfableListView
        /// <summary>
        /// Four labels for the pull, release, refreshing and tap states. In both languages the
        /// refreshing label matches LoadingStatusNotificatorLoadingText.
        /// </summary>
        public string PullToRefreshBinfableListViewPullToRefreshPullLabelText { get; set; }

        public string PullToRefreshBinfableListViewPullToRefreshReleaseLabelText { get; set; }

        public string PullToRefreshBinfableListViewPullToRefreshRefreshingLabelText { get; set; }
        
         public string PullToRefreshBinfableListViewPullToRefreshTapLabelText { get; set; }
        #endregion

        #region NewsListView
        public string NewsListViewEmpty { get; set; }

        #endregion

		#region NotificationExecutor
		public string NotificationExecutorText { get; set;}
		/// <summary>
		/// Both language values end with a space, so text joined directly after this one stays
		/// separated from it.
		/// </summary>
		public string NotificationExecutorBeginIn { get; set;}
		#endregion

		#region MessageDiaplayer
		/// <summary>
		/// Error, OK and Cancel captions; OK is "OK" in both languages.
		/// </summary>
		public string MessageDiaplayerErrorText
		{
			get;
			set;
		}

		public string MessageDiaplayerOkText
		{
			get;
			set;
		}

		public string MessageDiaplayerCancelText
		{
			get;
			set;
		}
		#endregion
		#region BaseView
		public string BaseViewTextRefresh
		{
			get;
			set;
		}
		public string BaseViewGoHome
		{
			get;
			set;
		}
		#endregion

		#region MapPage
		public string MapPageTextLocationIsDetermined
		{
			get;
			set;
		}
		#endregion

		#region MapPinAreaOverlay
		/// <summary>
		/// The cancel and go captions; the English go caption is "View".
		/// </summary>
		public string MapPinAreaOverlayTextCancel
		{
			get;
			set;
		}

		public string MapPinAreaOverlayTextGo
		{
			get;
			set;
		}
		#endregion

		#region SettingPageView
		/// <summary>
		/// Both branches set this, to "Уведомления" or "Notifications".
		/// </summary>
		public string SettingPageViewTextNotificationTitle
		{
			get;
			set;
		}
		#endregion

		/// <summary>
		/// The id of the application theme (@style/design) as text, for DialogFragment.SetStyle.
		/// </summary>
		public string ApplicationStyle
		{
			get { return Resource.Style.design.ToString(); }
		}
		#endregion
		#region ILocalizationStrings implementation

		/// <summary>
		/// The base call has to come first because it sets LanguageName and the shared texts. It
		/// also ignores the same codes this switch ignores, so after any recognized code the shared
		/// and Android texts end up in one language.
		/// </summary>
		public override void SetStringsLanguage(string language)
		{
			// Устанавливает язык для основного приложения
			base.SetStringsLanguage(language);

			// Устанавливает язык для проекта Nortaren.Mobile.Droid
			switch (language) 
			{
				// The region markers inside this case only group lines and have no effect at run
				// time.
				case "ru":
					#region ILocalizationStrings
					AskQuestionPageDone = "Отправить";

					AskQuestionPageFullName = "Имя и фамилия";

					AskQuestionPageEmail = "E-mail";

					AskQuestionButtonText = "Задать вопрос";

					Android2UnsupportedFuture = "Данная функция недоступна\nна Android 2.x";

					SearchPlaceholder = "Поиск";

			
					#region MyWebViewClient implementation
					MyWebViewErrorLoading = "Не удалось загрузить страницу. проверьте соединение с интернетом.";
					#endregion

					#region EventListView implementation
					EventListViewProgram = "Программа";

					EventListViewFavorite = "Избранное";
					#endregion

					#region FilterDialogPopupTake
					FilterDialogPopupTake = "Принять";
					FilterDialogPopupClear = "Очистить";
					#endregion

					// Going by the texts ("In favorites" and "Add to favorites"), Like describes
					// an item that is already a favorite and UnLike the action of adding one.
					TextViewPlusLikeTextLike = "В избранном";

					TextViewPlusLikeTextUnLike = "В избранное";

					#region ExpertInfoControl
					ExpertInfoControlLike = "Мне нравится";
					#endregion

					#region SendQuestionPage
					SendExpertMessagePageDone = "Готово";

					SendExpertMessagePageLastName = "Фамилия";

					SendExpertMessagePageEmail = "E-mail";

					SendExpertMessagePageQuestion = "Ваш вопрос";
					#endregion

					#region ExpertsListView

					ExpertsListViewEmpty = "Элементы не найдены.";

					// The "\n\n" leaves an empty line between the explanation and the hint on how
					// to fill the list.
					ExpertsCompatibilitiesListViewEmpty = "Здесь будет список участников, близких вам по интересам.\n\nЧтобы узнать кто это: добавляйте в «Избранное» события и ставьте «Мне нравится» участникам.";

					ExpertsCompatibilitiesListViewNoEmpty = "Мы нашли участников, интересы которых, вероятно, совпадают с вашими. Этот список постоянно обновляется, не пропустите полезные контакты!";
					#endregion

					#region CatalogListView

					CatalogListViewEmpty = "Элементы не найдены.";
					#endregion

					#region SendNewsButtonTextEnabledConverter

					SendNewsButtonTextEnabledConverterClassSending = "Отправить";

					SendNewsButtonTextEnabledConverterClassSend = "Отправка...";
					#endregion

					#region LoadingStatusNotificator
					LoadingStatusNotificatorLoadingText = "Загрузка...";

					LoadingStatusNotificatorLoadingDataText = "Загрузка данных";
					#endregion

					#region PullToRefreshHeader

					PullToRefreshHeaderText = "Обновить";
					#endregion

					#region SendNewsPage

					SendNewsPageFirstName = "Имя";

					SendNewsPageLastName = "Фамилия";

					SendNewsPageComment = "Ваш комментарий";
					#endregion

					#region CameraLinearLayout

					CameraLinearLayoutPhoto = "Сделать фото";

					CameraLinearLayoutGallery = "Из галереи";
					#endregion

					#region PullToRefreshBinfableListView
					PullToRefreshBinfableListViewPullToRefreshPullLabelText = "Потяните для обновления...";

					PullToRefreshBinfableListViewPullToRefreshReleaseLabelText = "Отпустите для обновления...";

					PullToRefreshBinfableListViewPullToRefreshRefreshingLabelText = "Загрузка...";

					PullToRefreshBinfableListViewPullToRefreshTapLabelText = "Обновить";
					#endregion

					#region NewsListView
					NewsListViewEmpty = "Элементы не найдены.";
					#endregion

					#region NotificationExecutor
					NotificationExecutorText = "Напоминание о событии";
					NotificationExecutorBeginIn = "Начало в ";
					#endregion

					#region MessageDiaplayer
					MessageDiaplayerErrorText = "Ошибка";
					MessageDiaplayerOkText = "OK";
					MessageDiaplayerCancelText = "Отмена";
					#endregion

					#region BaseView
					BaseViewTextRefresh = "Обновить";
					BaseViewGoHome = "Домой";
					#endregion

					#region MapPage
					MapPageTextLocationIsDetermined = "Местоположение определено";
					#endregion

					#region MapPinAreaOverlay
					MapPinAreaOverlayTextCancel = "Отмена";
					MapPinAreaOverlayTextGo = "Перейти";
					#endregion

					SettingPageViewTextNotificationTitle = "Уведомления";
					#endregion
					break;
				// Assigns exactly the properties the Russian branch assigns, in the same order.
				case "en":
					#region ILocalizationStrings
					AskQuestionPageDone = "Send";

					AskQuestionPageFullName = "Full name";

					AskQuestionPageEmail = "E-mail";

					AskQuestionButtonText = "Ask question";

					// The "\n" breaks the message after "unsupported".
					Android2UnsupportedFuture = "This feature is unsupported\nby android 2.x";

					SearchPlaceholder = "Search";


					#region MyWebViewClient implementation
					MyWebViewErrorLoading = "Couldn't load this page. Please try again later.";
					#endregion

					#region EventListView implementation
					EventListViewProgram = "Agenda";

					EventListViewFavorite = "Favorites";
					#endregion

					#region FilterDialogPopupTake
					FilterDialogPopupTake = "OK";
					FilterDialogPopupClear = "Clear";
					#endregion

					TextViewPlusLikeTextLike = "In favorites";

					TextViewPlusLikeTextUnLike = "Add to favorites";

					#region ExpertInfoControl
					ExpertInfoControlLike = "Like";
					#endregion

					#region SendQuestionPage
					SendExpertMessagePageDone = "Done";

					SendExpertMessagePageLastName = "Last name";

					SendExpertMessagePageEmail = "E-mail";

					SendExpertMessagePageQuestion = "Your message";
					#endregion

					#region ExpertsListView

					ExpertsListViewEmpty = "No items found.";

					// Built like the Russian text, with the same blank line from "\n\n".
					ExpertsCompatibilitiesListViewEmpty = "The list of participants who have common interests with you will be displayed here.\n\nYou can add events to favorites and \"like\" participants to discover who they are.";

					ExpertsCompatibilitiesListViewNoEmpty = "We have found the participants who may have the same interests with you. This list updates regularly, don't miss useful contacts!";
					#endregion

					#region CatalogListView

					CatalogListViewEmpty = "No items found.";
					#endregion

					#region SendNewsButtonTextEnabledConverter

					SendNewsButtonTextEnabledConverterClassSending = "Send";

					SendNewsButtonTextEnabledConverterClassSend = "Sending...";
					#endregion

					#region LoadingStatusNotificator
					LoadingStatusNotificatorLoadingText = "Updating...";

					LoadingStatusNotificatorLoadingDataText = "Updating";
					#endregion

					#region PullToRefreshHeader

					PullToRefreshHeaderText = "Refresh";
					#endregion

					#region SendNewsPage

					SendNewsPageFirstName = "First name";

					SendNewsPageLastName = "Last name";

					SendNewsPageComment = "Your message";
					#endregion

					#region CameraLinearLayout

					CameraLinearLayoutPhoto = "Take a photo";

					CameraLinearLayoutGallery = "Choose from gallery";
					#endregion

					#region PullToRefreshBinfableListView
					PullToRefreshBinfableListViewPullToRefreshPullLabelText = "Pull to refresh...";

					PullToRefreshBinfableListViewPullToRefreshReleaseLabelText = "Release to refresh...";

					PullToRefreshBinfableListViewPullToRefreshRefreshingLabelText = "Updating...";

					PullToRefreshBinfableListViewPullToRefreshTapLabelText = "Refresh";
					#endregion

					#region NewsListView
					NewsListViewEmpty = "No items found.";
					#endregion

					#region NotificationExecutor
					NotificationExecutorText = "Event reminder";
					NotificationExecutorBeginIn = "Beginning in ";
					#endregion

					#region MessageDiaplayer
					MessageDiaplayerErrorText = "Error";
					MessageDiaplayerOkText = "OK";
					MessageDiaplayerCancelText = "Cancel";
					#endregion

					#region BaseView
					BaseViewTextRefresh = "Refresh";
					BaseViewGoHome = "Main menu";
					#endregion

					#region MapPage
					MapPageTextLocationIsDetermined = "Location is determined";
					#endregion

					#region MapPinAreaOverlay
					MapPinAreaOverlayTextCancel = "Cancel";
					MapPinAreaOverlayTextGo = "View";
					#endregion

					SettingPageViewTextNotificationTitle = "Notifications";
					#endregion
					break;
				// Unknown codes land here, as in the base class, so no text is touched.
				default:
					break;
			}
		}
		#endregion
	}
}
