/*
 * Holds one set of interface texts as plain string properties and refills them all at once
 * whenever a language is applied. A single shared object is built on first access. Its constructor
 * applies the saved language setting if there is one, otherwise the two-letter code of the current
 * thread's culture. Applying a language cuts the code down to its part before the first hyphen and
 * swaps unsupported codes for the first supported one. It then assigns every property from the
 * matching case, records the code in Language and passes the same code to the optional
 * ViewsStrings object. Readers always get whatever the last applied language left in each
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nortaren.Mobile.Core.BL;
using Nortaren.Mobile.Core.BL.Managers;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.Localization
{
    /// <summary>
    /// Every text is an auto-property with no initial value, so each starts as null until
    /// SetStringsLanguage fills it. The constructor has no access modifier and is therefore
    /// private, so Instance is the only way to get an object. That object has already run
    /// SetStringsLanguage once before anyone can read it.
    /// </summary>
    public class LocalizationStrings : ILocalizationStrings
    {
        /// <summary>
        /// Stays null until Instance is first read; after that it holds the one object that every
        /// later read returns, and nothing in this class resets or replaces it.
        /// </summary>
        private static LocalizationStrings instance;
        /// <summary>
        /// Chooses the starting language in a fixed priority: a stored user choice wins, and only
        /// when none is stored does the device culture decide. Both paths end in
        /// SetStringsLanguage, which does the fallback and normalisation, so the constructor passes
        /// the raw value through untouched.
        /// </summary>
        LocalizationStrings ()
        {
            // An empty or blank stored value is treated as no choice at all. The early return
            // keeps the device culture from overriding a saved choice; without it the texts would
            // be filled twice and end in the device language.
            if (!string.IsNullOrWhiteSpace (SettingManager.SelectedLanguage)) {
                SetStringsLanguage (SettingManager.SelectedLanguage);
                return;
            }

            // TwoLetterISOLanguageName never contains a hyphen, so the split in SetStringsLanguage
            // leaves it as is: a thread culture of ru-RU gives "ru" and en-GB gives "en". The
            // invariant culture reports "iv", which is then handled by the fallback to the first
            // supported language.
            string language = (Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);
            SetStringsLanguage (language);
        }

        /// <summary>
        /// Lazily creates the shared object on its first read, which also runs the constructor's
        /// language selection, and hands back that same object on every later read.
        /// </summary>
        public static LocalizationStrings Instance
        {
            get {
                if (instance == null) {
                    instance = new LocalizationStrings ();
                }
                return instance;
            }
        }

        /// <summary>
        /// Records the normalised two-letter code that the last completed SetStringsLanguage call
        /// applied, not the raw argument; for example, a call with "en-US" leaves "en" here. The
        /// setter is public, but writing to it changes none of the texts.
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// UnderDevelopment is a general notice shared across screens. EmailError is the message
        /// shown when an email cannot be sent because no mail account is configured on the device.
        /// </summary>
        public string UnderDevelopment { get; set; }
        public string EmailError { get; set; }

        /// <summary>
        /// Both language cases assign the same value here, so the application title does not change
        /// with the language.
        /// </summary>
        public string ApplicationTitle { get; set; }

        #region Appointment

        /// <summary>
        /// Appointment texts come in groups per action. Accept, Create, Decline and Cancel each
        /// have a progress title plus a Success and a Failure text, while GetAvailableRooms has
        /// only a title and a Failure text. Properties whose names end in Lable are field labels on
        /// the appointment profile screen.
        /// </summary>
        public string AppointmentProfileTitle { get; set;}
        public string AppointmentRoomsUnavailable { get; set;}
        public string AppointmentSelectFromList{ get; set;}
        public string AppointmentSelectMeetingPlace{ get; set;}
        public string AppointmentSelectMeetingDate{ get; set;}
        public string AppointmentSelectMeetingTimeTitle{ get; set;}
        public string AppointmentSelectMeetingTimeSubtitle{ get; set;}
        public string AppointmentAccept{ get; set;}
        public string AppointmentAcceptSuccess{ get; set;}
        public string AppointmentAcceptFailure{ get; set;}
        public string AppointmentCreate{ get; set;}
        public string AppointmentCreateSuccess{ get; set;}
        public string AppointmentCreateFailure{ get; set;}
        /// <summary>
        /// One shared confirmation question with no action named in it, so the same text can stand
        /// before any of the appointment actions above.
        /// </summary>
        public string AppointmentShureText{ get; set;}
        public string AppointmentDecline{ get; set;}
        public string AppointmentDeclineSuccess{ get; set;}
        public string AppointmentDeclineFailure{ get; set;}
        public string AppointmentCancel{ get; set;}
        public string AppointmentCancelSuccess{ get; set;}
        public string AppointmentCancelFailure{ get; set;}
        public string AppointmentGetAvailableRooms{ get; set;}
        public string AppointmentGetAvailableRoomsFailure{ get; set;}
        public string AppointmentsEmpty { get; set;}
        public string ListYourAppointments { get; set;}
        public string AppointmentProfileDateLabel{ get; set;}
        public string AppointmentProfileTimeLabel{ get; set;}
        public string AppointmentProfileAddToCalendarLable{ get; set;}
        public string AppointmentProfilePlaceLable{ get; set;}
        public string AppointmentProfileCommentLable{ get; set;}
        public string AppointmentProfileCancelButtonTitle{ get; set;}
        public string AppointmentProfileSendButtonTitle{ get; set;}
        public string AppointmentProfileAcceptButtonTitle{ get; set;}
        public string AppointmentProfileDeclineButtonTitle{ get; set;}
        /// <summary>
        /// Short labels for the appointment list, one per state: approved, incoming, outgoing,
        /// declined and passed. Both languages keep them in lower case.
        /// </summary>
        public string AppointmentListStateApproved{ get; set;}
        public string AppointmentListStateIncoming{ get; set;}
        public string AppointmentListStateOutgoing{ get; set;}
        public string AppointmentListStateDeclined{ get; set;}
        public string AppointmentListStatePassed{ get; set;}

        #endregion
        #region Questions

        /// <summary>
        /// Access-check messages: one for when the check itself cannot reach the network, and one
        /// each for a refused question or a refused file download. Both refusal texts tell the user
        /// to contact the organisers.
        /// </summary>
        public string AccessManagerNetworkError { get; set;}
        public string AccessManagerQuestionsAccessError { get; set;}
        public string AccessManagerFilesAccessError { get; set;}
        public string AskQuestionViewModelReportError{ get; set;}
        public string AskQuestionButtonTitle{ get; set;}
        public string QuestionsScreenTitle { get; set;}
        public string QuestionsUpdateErrorMessage{ get; set;}

        #endregion

        #region Authentication

        /// <summary>
        /// AuthenticationFailedErrorMessage covers a failed sign-in attempt; the other texts in
        /// this region belong to the passcode prompt shown at startup.
        /// </summary>
        public string AuthenticationFailedErrorMessage { get; set; }

        /// <summary>
        /// Start, End and EndSingle read as pieces of one sentence with a remaining-count placed
        /// between them. Start ends just before the number, and End and EndSingle are alternative
        /// endings for different counts; the Russian pair uses two different grammatical forms.
        /// Last replaces the whole sentence on the final showing.
        /// </summary>
        public string AuthenticationPassCodeTextStart { get; set; }

        public string AuthenticationPassCodeTextEnd { get; set; }

        public string AuthenticationPassCodeTextEndSingle { get; set; }

        public string AuthenticationPassCodeTextLast { get; set; }

        public string AuthenticationPassCodeText { get; set; }

        #endregion

        #region Areas

        /// <summary>
        /// Area and map titles. The Sheme and Scheme texts name the floor-plan view and the Map
        /// texts name the geographic map; MapViewModelTitle reuses the word for areas rather than
        /// for map.
        /// </summary>
        public string AreaDisplayHtmlPageViewModelTitle { get; set; }

        public string AreaInfoViewModelAddressLabelTitle { get; set; }

        public string AreaInfoViewModelSubareasTitleSheme { get; set; }

        public string AreaInfoViewModelSubareasTitleAreas { get; set; }

        public string AreaProfilePageViewModelTitle { get; set; }

        public string AreasListPageViewModelTitle { get; set; }

        public string MapViewModelStaticTitle { get; set; }

        public string MapViewModelTitle { get; set; }

        public string MapViewModelMenuTextMap { get; set; }

        public string MapViewModelMenuTextScheme { get; set; }


        /// <summary>
        /// The two calendar-state texts label the same control before and after the conference has
        /// been added. CalendarAppMissed is for when no calendar app is installed, and
        /// CalendarAddError is for when adding the event fails.
        /// </summary>
        public string ConferenceInCalendar {get; set; }

        public string ConferenceIsNotInCalendar {get; set; }

        public string CalendarAddError { get; set; }

        public string CalendarAppMissed { get; set; }
        #endregion


        #region Catalog

        /// <summary>
        /// Catalog titles. In both languages the static and the dynamic page title are given the
        /// same text.
        /// </summary>
        public string CatalogItemProfilePageViewModelContactsCollectionTitle { get; set; }

        public string CatalogItemProfilePageViewModelLinksTitle { get; set; }

        public string CatalogPageViewModelStaticTitle { get; set; }

        public string CatalogPageViewModelTitle { get; set; }

        #endregion

        #region ConferenceList

        /// <summary>
        /// Conference list texts, including the notice that the conference the user had chosen was
        /// deleted and the prompt for the language in which a conference should be loaded.
        /// </summary>
        public string ConferenceListViewModelTitle { get; set; }

        public string ConferenceListViewModelStaticTitle { get; set; }

        public string ConferenceListViewModelMessageAbouteDeleteCurrentConference { get; set; }

        public string ConferenceListViewModelSelectConferenceLanguage { get; set; }

        #endregion

        #region Experts

        /// <summary>
        /// ExpertsKfAllStaticTitle is the "All" entry of the participant filter; the list page
        /// titles that follow use the same word in both forms.
        /// </summary>
        public string ExpertsKfAllStaticTitle { get; set; }

        public string ExpertListPageViewModelStaticTitle { get; set; }

        public string ExpertListPageViewModelTitle { get; set; }

        public string ExpertsGroupedListViewModelTitle { get; set; }


        public string ExpertProfilePageViewModelTitle { get; set; }
        /// <summary>
        /// The prompt carries a {0} placeholder in both languages for the contact's name, so any
        /// change to either text must keep exactly one {0}. IOsAutorizationDenied is a
        /// privacy-refusal message and is kept here alongside the others.
        /// </summary>
        public string ExpertProfilePageViewModelAddContactPrompt  { get; set ;}
        public string ExpertProfilePageViewModelAddContactError  { get; set ;}
        public string ExpertProfilePageViewModelAddContactSuccess  { get; set ;}
        public string ExpertProfilePageViewModelAddContactIOsAutorizationDenied  { get; set ;}
        public string ExpertProfilePageViewModelAddContactFaled { get; set ;}
        /// <summary>
        /// The Russian case gives ExpertLike and ExpertLikedFormatString the same text, while the
        /// English case gives them different texts; neither assigned value contains a format
        /// placeholder.
        /// </summary>
        public string ExpertLike { get; set ;}
        public string ExpertLikedFormatString { get; set ;}

        /// <summary>
        /// Prompts and results for sending a message or question to a participant. FirstName and
        /// Email are validation hints, and Anonymously labels the option to send without a name.
        /// </summary>
        public string SendExpertMessageViewModelUserFirstName { get; set; }

        public string SendExpertMessageViewModelUserEmail { get; set; }

        public string SendExpertMessageViewModelMessage { get; set; }

        public string SendExpertMessageViewModelReportError { get; set; }

        public string SendExpertMessageViewModelShowMessage { get; set; }

        public string SendExpertMessageViewModelQuestion { get; set; }

        public string SendExpertMessageViewModelAnonymously { get; set; }
        #endregion


        #region Files

        /// <summary>
        /// Both languages start this text with three newlines and carry {0} for the app name, so it
        /// reads as a signature appended below the content being sent; the newlines keep that
        /// signature apart from the body.
        /// </summary>
        public string FileListItemViewModelSendText{ get; set; }

        /// <summary>
        /// FileOpenFailedText is for the case where no installed app can open the file type. The
        /// loading texts mark the stages of a download, and FileLoadedText is an empty string in
        /// both languages.
        /// </summary>
        public string FileOpenFailedText { get; set; }

        public string FileLoadStartedText { get; set; }

        public string FileLoadingText {get;set;}

        public string FileLoadedText {get;set;}

        #endregion

        #region Information


        /// <summary>
        /// Information and partner page titles; the partners title is present both as its own page
        /// title and as a section title inside the info pages.
        /// </summary>
        public string PartnersPageViewModelStaticTitle { get; set; }

        public string InfoPagesViewModelStaticTitle { get; set; }

        public string InfoPagesViewModelStaticPartnersTitle { get; set; }

        public string InfoPagesViewModelTitle { get; set; }

        #endregion

        #region News

        /// <summary>
        /// News feed texts. StaticTitle and Title get identical values in each language.
        /// ShowMessage is the refresh-failure notice, and Empty is the empty-list text.
        /// </summary>
        public string NewsListPageViewModelStaticTitle { get; set; }

        public string NewsListPageViewModelTitle { get; set; }

        public string NewsListPageViewModelAddNews { get; set; }

        public string NewsListPageViewModelAddPhoto { get; set; }

        public string NewsListPageViewModelShowMessage { get; set; }

        public string NewsListPageEmpty { get; set; }


        /// <summary>
        /// Validation hints and results for posting news; SendNewsViewModelPhoto asks for either a
        /// photo or a comment, so at least one of the two is expected.
        /// </summary>
        public string SendNewsViewModelUserFirstName { get; set; }

        public string SendNewsViewModelMessage { get; set; }

        public string SendNewsViewModelPhotoName { get; set; }

        public string SendNewsViewModelPhoto { get; set; }

        public string SendNewsViewModelReportError { get; set; }

        public string SendNewsViewModelShowMessage { get; set; }


        /// <summary>
        /// TwitterLengthLeft ends with a colon and a space in both languages so that a
        /// remaining-character count can be appended straight after it.
        /// </summary>
        public string SendViaTwitter { get; set; }

        public string TwitterLengthLeft { get; set; }

        public string TwitterLoginError { get; set; }

        public string TwitterThanksMessage { get; set; }


        public string NewsProfilePageViewModelGoLink { get; set; }



        /// <summary>
        /// Titles for the sections of the home panorama, kept in lower case in both languages.
        /// </summary>
        public string PanoramaExpertsViewModelTitle { get; set; }

        public string PanoramaFavoritesEventsViewModelTitle { get; set; }

        public string PanoramaMenuViewModelTitle { get; set; }

        public string PanoramaSoonEventsViewModelTitleSoon { get; set; }

        public string PanoramaSoonEventsViewModelTitleProgram { get; set; }

        /// <summary>
        /// Carries {0} in both languages for what follows "all", so the caller must format it with
        /// one argument.
        /// </summary>
        public string HomeViewExpertsButton { get; set; }

        #endregion

        #region Schedule


        /// <summary>
        /// Event profile sub-headers and titles. TextShare labels the share action, and
        /// SharePatternText below is the opening of the shared sentence.
        /// </summary>
        public string EventProfilePageViewModelExpertsListSubheader { get; set; }

        public string EventProfilePageViewModelEventsListSubheader { get; set; }

        public string EventProfilePageViewModelFilesCollectionTitle { get; set; }

        public string EventProfilePageViewModelTitle { get; set; }

        public string EventProfilePageQuestionsViewModelTitle { get; set; }

        public string EventProfilePageUpdateQuestionsError{ get; set; }

        public string TextShare { get; set; }

        /// <summary>
        /// Ends with a space in both languages so that the event name can be concatenated directly
        /// after it.
        /// </summary>
        public string SharePatternText { get; set; }
        public string EventsDateListViewModelEventsListSubheader { get; set; }

        public string EventsListPageViewModelStaticTitle { get; set; }

        public string EventsListPageViewModelTitle { get; set; }

        public string EventsListPageViewModelFavoritesTitle { get; set; }

        public string EventsListPageViewModelAllTagTitle { get; set; }

        /// <summary>
        /// Empty-state texts for the lists. The embedded "\n" characters split the message over
        /// several lines inside the empty-list label.
        /// </summary>
        public string ProgramEmpty { get; set; }

        public string FavoriteEmpty { get; set; }

        public string ExpertsEmpty { get; set; }

        /// <summary>
        /// In both languages a suffix is glued straight after {0}: the Russian text adds a case
        /// ending and the English text adds a plural "s". The substituted word must therefore be a
        /// bare noun that takes that suffix.
        /// </summary>
        public string FavoriteExpertsEmpty { get; set; }

        public string CatalogEmpty { get; set; }

        public string CatalogFavoritesEmpty { get; set; }

        public string CompatibilityEmpty { get; set; }

        public string MessagesEmpty { get; set; }



        #endregion

        #region Notes

        /// <summary>
        /// Note texts cover the note editor's buttons, the notes list, the progress title shown
        /// while a digest of notes is built for export, and the label for a note that is not linked
        /// to any item.
        /// </summary>
        public string NoteViewModelStaticTitle { get; set; }

        public string NotesButtonDoneTitle { get; set; }

        public string NotesButtonChangeTitle { get; set; }

        public string GoToLinkedButtonTitle { get; set; }

        public string NotesListPageViewModelStaticTitle { get; set; }

        public string NotesExportButtonTitle { get; set; }

        public string NoteCreateButtonTitle { get; set; }

        public string NotesDigestGenerationTitle { get; set; }

        public string NoteSendToEmailButtonTitle { get; set; }

        public string NotesEmpty { get; set; }

        public string NoteItemNotFound { get; set; }

        public string AddNote { get; set; }

        #endregion

        #region Settings

        /// <summary>
        /// Loading-page error prompts end in a retry question. SelectConferenceLanguage asks which
        /// language a conference should be downloaded in.
        /// </summary>
        public string LoadingPageViewModelReportError { get; set; }

        public string LoadingPageViewModelChangeLanguageError { get; set; }

        public string LoadingPageViewModelSelectConferenceLanguage { get; set; }

        public string SettingsPageViewModelStaticTitle { get; set; }

        /// <summary>
        /// Pert1 and Pert2 are two halves of one confirmation question with a language name placed
        /// between them. Pert1 ends with a space and Pert2 starts with one, so plain concatenation
        /// spaces the name correctly.
        /// </summary>
        public string SettingsPageViewModelMessageTextPert1 { get; set; }

        public string SettingsPageViewModelMessageTextPert2 { get; set; }

        /// <summary>
        /// Unlike the other texts, its setter is private, so only SetStringsLanguage inside this
        /// class can change it.
        /// </summary>
        public string SettingsLanguageTitle { get; private set; }

        public string SettingsUserTitle { get; set; }

        public string SettingsLoginTitle { get; set; }

        public string SettingsLogoutTitle { get; set; }

        public string SettingsLogoutConfirmationMessage { get; set; }
        public string SettingsNotificationsText { get; set; }
        #endregion

        #region Conversations
        /// <summary>
        /// Chat texts: the button that loads earlier messages, the send button, a connection error,
        /// a send error and the title of the conversation history.
        /// </summary>
        public string ConversationViewModelShowPrevious { get; set;}
        public string ConversationViewModelSendText { get; set;}
        public string ChatConnectionError{get; set;}
        public string ConversationViewModelSendMessageError { get; set;}
        public string ConversationHistoryViewModelTitle { get;set; }
        #endregion

        #region Guide

        /// <summary>
        /// Guide tour title and the buttons that start and end the tour.
        /// </summary>
        public string GuideTourTitle { get; set; }

        public string StartGuideTourButtonTitle { get; set; }

        public string EndGuideTourButtonTitle { get; set; }

        #endregion

        #region Surveys

        /// <summary>
        /// Survey result and confirmation messages. The Russian confirmation also warns that
        /// answers cannot be changed after submitting, and the English one does not.
        /// </summary>
        public string SurveyErrorTitle { get; set; }

        public string SurveyErrorMessage { get; set; }

        public string SurveySuccessMessage { get; set; }

        public string SurveyAlreadySubmittedMessage { get; set; }

        public string SurveySubmitConfirmationMessage { get; set; }

        #endregion

        /// <summary>
        /// An optional second text set that receives every language applied here. The constructor
        /// applies the first language before this property can be assigned, so an object set here
        /// only follows later SetStringsLanguage calls.
        /// </summary>
        public ILocalizationStrings ViewsStrings {
            get;
            set;
        }

        /// <summary>
        /// Reduces the argument to a two-letter code, checks it against the supported list, and
        /// fills every property from the matching case. It then records the code and forwards it to
        /// ViewsStrings. Any property that a case leaves unassigned keeps its text from the
        /// previously applied language, or stays null on the first call, so both cases must assign
        /// the full set.
        /// </summary>
        public void SetStringsLanguage (string language)
        {
            // Keeps only the part before the first hyphen, so "en-US" becomes "en". A null
            // argument throws NullReferenceException, and a string such as "" or "-" leaves an
            // empty array, so indexing [0] throws IndexOutOfRangeException.
            language = language.Split (new[] { '-' }, StringSplitOptions.RemoveEmptyEntries) [0];
            // Filled with the prefix of each supported entry, in the list's own order, because the
            // fallback below takes the first element.
            List<string> languages = new List<string> ();

            foreach (string i in ApplicationConstants.SupportedLanguage) {
                // An entry made only of hyphens, or an empty entry, would produce an empty array
                // here and make ElementAt(0) throw.
                string[] splittedValue = i.Split (new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                languages.Add (splittedValue.ElementAt (0));
            }

            // Matching uses ordinary case-sensitive string equality, so "RU" does not match "ru".
            // As an example, a supported list of "ru-RU" and "en-US" gives "ru" and "en": input
            // "en-GB" then stays "en", and "de" falls back to "ru". With an empty list the
            // fallback is null.
            if (!languages.Contains (language)) {
                language = languages.FirstOrDefault ();
            };

            // Only "ru" and "en" have texts. Every other value, including null, goes to the
            // default branch.
            switch (language) {
            case "ru":
                // The Russian case assigns the full set of texts. Keep it in step with the English
                // case, because a property missing here would keep the English text after a switch
                // from English.
                ApplicationTitle = "Nortaren";
                AccessManagerNetworkError = "Не удалось проверить права доступа. Проверте подключение к интернет или повторите проверку позднее";
                AccessManagerQuestionsAccessError = "К сожалению, Вы не можете задать вопрос участнику, пожалуйста, обратитесь к организаторам, для предоставления доступа.";
                AccessManagerFilesAccessError = "К сожалению, Вы не можете получить скачать файл, пожалуйста, обратитесь к организаторам, для предоставления доступа.";
                UnderDevelopment = "Данный функционал находится в\u00A0разработке";
                AppointmentProfileTitle = "Встреча";
                AppointmentRoomsUnavailable = "Комнаты недоступны";
                AppointmentSelectFromList = "Выбрать из списка";
                AppointmentSelectMeetingPlace = "Пожалуйста, выберите место встречи";
                AppointmentSelectMeetingDate = "Пожалуйста, выберите дату встречи";
                AppointmentSelectMeetingTimeTitle = "Время встречи";
                AppointmentSelectMeetingTimeSubtitle = "Встреча длится 30 минут";
                AppointmentAccept = "Подтверждение встречи";
                AppointmentAcceptSuccess = "Встреча успешно подтверждена";
                AppointmentAcceptFailure = "Во время подтверждения встречи произошла ошибка";
                AppointmentCreate = "Назначение встречи";
                AppointmentCreateSuccess = "Встреча успешно создана";
                AppointmentCreateFailure = "Во время назначения встречи произошла ошибка";
                AppointmentShureText = "Вы уверены?";
                AppointmentDecline = "Отклонение встречи";
                AppointmentDeclineSuccess = "Встреча отклонена";
                AppointmentDeclineFailure = "Во время отклонения встречи произошла ошибка";
                AppointmentCancel = "Отмена встречи";
                AppointmentCancelSuccess = "Встреча отменена";
                AppointmentCancelFailure = "Во время отменения встречи произошла ошибка";
                AppointmentGetAvailableRooms = "Получение доступных комнат";
                AppointmentGetAvailableRoomsFailure = "Во время получения доступных переговорок произошла ошибка";
                AppointmentsEmpty = "Встреч не назначено";
                ListYourAppointments = "Ваши встречи";
                AppointmentProfileDateLabel = "Дата встречи";
                AppointmentProfileTimeLabel = "Время встречи";
                AppointmentProfileAddToCalendarLable = "Добавить встречу в календарь";
                AppointmentProfilePlaceLable = "Место";
                AppointmentProfileCommentLable = "Комментарий";
                AppointmentProfileCancelButtonTitle = "Отменить приглашение";
                AppointmentProfileSendButtonTitle = "Отправить приглашение";
                AppointmentProfileAcceptButtonTitle = "Принять приглашение";
                AppointmentProfileDeclineButtonTitle = "Отклонить приглашение";
                AppointmentListStateApproved = "одобренные встречи";
                AppointmentListStateIncoming = "вас приглашают";
                AppointmentListStateOutgoing = "вы пригласили";
                AppointmentListStateDeclined = "отмененные";
                AppointmentListStatePassed = "прошедшие";



                AskQuestionViewModelReportError = "Ошибка отправки вопроса, пожалуйста попробуйте позже";
                AskQuestionButtonTitle = "Задать вопрос";
                QuestionsScreenTitle = "Вопросы";
                QuestionsUpdateErrorMessage = "Произошла ошибка при попытке обновления вопросов, пожалуйста попробуйте позже";

                AuthenticationFailedErrorMessage = "Попытка аутентификации завершилась с ошибкой";

                // The Russian start piece ends on the word for "more" and waits for a number. The
                // two endings that follow differ only in grammatical number.
                AuthenticationPassCodeTextStart = "Если код не введен, этот экран будет показан при запуске еще";

                AuthenticationPassCodeTextEnd = "раза.";

                AuthenticationPassCodeTextEndSingle = "раз.";

                AuthenticationPassCodeTextLast = "Этот экран показан при запуске в последний раз, чтобы авторизоваться можно будет воспользоваться настройками приложения.";

                AuthenticationPassCodeText = "ВАЖНО! Приложение ЭКСПО-Саммит является мультиивентным, не удаляйте его после окончания мероприятия - и Вы будете в курсе подготовки ближайших ЭКСПО-Саммитов.";

                AreaDisplayHtmlPageViewModelTitle = "Схема";

                AreaInfoViewModelAddressLabelTitle = "Показать на карте";

                AreaInfoViewModelSubareasTitleSheme = "Схема";

                AreaInfoViewModelSubareasTitleAreas = "Площадки";

                AreaProfilePageViewModelTitle = "Площадка";

                AreasListPageViewModelTitle = "Площадки";

                MapViewModelStaticTitle = "Карта";

                MapViewModelTitle = "Площадки";

                MapViewModelMenuTextMap = "Карта";

                MapViewModelMenuTextScheme = "Схема";

                CatalogItemProfilePageViewModelContactsCollectionTitle = "Контакты";

                CatalogItemProfilePageViewModelLinksTitle = "Ссылки";

                CatalogPageViewModelStaticTitle = "Каталог";

                CatalogPageViewModelTitle = "Каталог";

                ConferenceInCalendar = "В календаре";

                ConferenceIsNotInCalendar = "Добавить в календарь";
                CalendarAppMissed = "Пожалуйста установите приложение календарь для добавления события";
                CalendarAddError = "Во время добавления события в календарь произошла ошибка";

                ConferenceListViewModelTitle = "Мероприятия";

                ConferenceListViewModelStaticTitle = "Выберете мероприятие";

                ConferenceListViewModelMessageAbouteDeleteCurrentConference = "Выбранное мероприятие было удалено";

                ConferenceListViewModelSelectConferenceLanguage = "Выберите язык";

                ExpertsKfAllStaticTitle = "Все";

                ExpertListPageViewModelStaticTitle = "Участники";

                ExpertListPageViewModelTitle = "Участники";


                ExpertsGroupedListViewModelTitle = "Эксперты";

                ExpertProfilePageViewModelTitle = "Эксперт";
                // The {0} is for the contact's name; the English case keeps the same single
                // placeholder.
                ExpertProfilePageViewModelAddContactPrompt = "Вы действительно хотите добавить контакты {0} в адресную книгу?";
                ExpertProfilePageViewModelAddContactError = "Ошибка при добавлении контакта";
                ExpertProfilePageViewModelAddContactSuccess = "Контакт добавлен";
                ExpertProfilePageViewModelAddContactIOsAutorizationDenied = "Доступ к адресной книге запещен настройками приватности. Разрешите доступ в настройках, что бы добавить контакт";
                ExpertProfilePageViewModelAddContactFaled = "Не удалось добавить контант в адресную книгу";
                ExpertLike = "Мне нравится";
                ExpertLikedFormatString = "Мне нравится";


                SendExpertMessageViewModelUserFirstName = "Введите Имя";

                SendExpertMessageViewModelUserEmail = "Введите правильный e-mail";

                SendExpertMessageViewModelMessage = "Ваш комментарий";

                SendExpertMessageViewModelReportError = "Ошибка отправки сообщения, пожалуйста попробуйте позже";

                SendExpertMessageViewModelShowMessage = "Сообщение отправлено";

                SendExpertMessageViewModelQuestion = "Ваш вопрос";

                SendExpertMessageViewModelAnonymously = "Анонимно";

                // Three leading newlines, then the signature with {0} for the app name, matching
                // the layout of the English text.
                FileListItemViewModelSendText = "\n\n\nОтправлено из приложения {0}";

                FileOpenFailedText = "К сожалению, приложений, с помощю которых можно открывать файлы такого типа нет.";

                FileLoadStartedText = "Загрузка началась.";

                // Empty in both languages, so setting this label after loading shows nothing.
                FileLoadedText = "";

                FileLoadingText = "Загрузка...";

                PartnersPageViewModelStaticTitle = "Партнёры";

                InfoPagesViewModelStaticTitle = "Информация";

                InfoPagesViewModelStaticPartnersTitle = "Партнёры";

                InfoPagesViewModelTitle = "Инфо";

                NewsListPageViewModelStaticTitle = "Живая лента";

                NewsListPageViewModelTitle = "Живая лента";

                NewsListPageViewModelAddNews = "Написать";

                NewsListPageViewModelAddPhoto = "Добавить";

                NewsListPageViewModelShowMessage = "Не удалось обновить новости. Проверьте подключение к интернету.";

                NewsListPageEmpty = "Элементы не найдены";

                SendNewsViewModelUserFirstName = "Введите ваше имя";

                SendNewsViewModelMessage = "Введите ваше сообщение";

                SendNewsViewModelPhotoName = "Ваш комментарий";

                SendNewsViewModelPhoto = "Загрузите фото или введите комментарий";

                SendNewsViewModelReportError = "Ошибка отправки новости, пожалуйста попробуйте позже";

                SendNewsViewModelShowMessage = "Ваш комментарий успешно отправлен";

                NewsProfilePageViewModelGoLink = "Перейти на сайт...";

                SendViaTwitter = "Опубликовать в Твиттер";

                TwitterLengthLeft = "Осталось символов: ";

                TwitterLoginError = "Пожалуйста добавьте учётную запись Твиттер в системных настройках";

                TwitterThanksMessage = "Спасибо! Ваша новость появится через несколько минут.";

                PanoramaExpertsViewModelTitle = "участники";

                PanoramaFavoritesEventsViewModelTitle = "избранное";

                PanoramaMenuViewModelTitle = "меню";

                PanoramaSoonEventsViewModelTitleSoon = "ближайшее";

                PanoramaSoonEventsViewModelTitleProgram = "программа";

                // {0} is filled by the caller, for example with the word for participants.
                HomeViewExpertsButton = "все {0}";
                EventProfilePageViewModelExpertsListSubheader = "Эксперты";

                EventProfilePageViewModelEventsListSubheader = "События";

                EventProfilePageViewModelFilesCollectionTitle = "Материалы";

                EventProfilePageViewModelTitle = "Событие";

                EventProfilePageQuestionsViewModelTitle = "Вопросы";

                EventsDateListViewModelEventsListSubheader = "События";
                EventProfilePageUpdateQuestionsError = "Не удалось обновить список вопросов. Проверьте подключение к интернету.";

                NoteViewModelStaticTitle = "Заметка";

                NotesButtonDoneTitle = "Готово";

                NotesExportButtonTitle = "Экспорт";

                NoteCreateButtonTitle = "Написать";

                NotesButtonChangeTitle = "Изменить";

                NotesListPageViewModelStaticTitle = "Заметки";

                NotesDigestGenerationTitle = "Создание дайджеста заметок...";

                GoToLinkedButtonTitle = "К элементу";

                NoteSendToEmailButtonTitle = "Отправить";

                NotesEmpty = "Здесь будут ваши заметки";

                NoteItemNotFound = "Не связана";

                AddNote = "В заметки";
                EventsListPageViewModelStaticTitle = "Программа";

                EventsListPageViewModelTitle = "Программа";

                EventsListPageViewModelFavoritesTitle = "Избранное";

            

                ProgramEmpty = "Элементы не найдены";

                FavoriteEmpty = "Здесь будут отображаться\nваши избранные события";

                ExpertsEmpty = "Элементы не найдены";

                // The Russian text attaches a case ending directly after {0}, so the word
                // substituted must be in its base form.
                FavoriteExpertsEmpty = "Вы не добавили ни одного\n{0}а в избранное";

                CatalogEmpty = "Нет элементов";

                CatalogFavoritesEmpty = "Вы не добавили ни одного\nэлемента в избранное";

                // Two literals joined with +. The "\n\n" at the end of the first one leaves a
                // blank line between the explanation and the hint below it.
                CompatibilityEmpty = "Здесь будет список участников,\nблизких вам по интересам.\n\n" +
                "Чтобы узнать кто это:\nдобавляйте в \"Избранное\" события и участников.";

                MessagesEmpty = "У вас нет личных сообщений";

                TextShare = "Поделиться";

                SharePatternText = "Я иду на ";








                    EventsListPageViewModelAllTagTitle = "Все";
                    LoadingPageViewModelReportError = "Не удаётся загрузить данные, возможно что-то с интернетом. Повторить попытку?";
                    LoadingPageViewModelChangeLanguageError = "Не удаётся загрузить данные для выбранного языка. Повторить попытку?";
                    LoadingPageViewModelSelectConferenceLanguage = "Выберите язык загружаемого мероприятия";
                    SettingsPageViewModelStaticTitle = "Настройки";
                    SettingsPageViewModelMessageTextPert1 = "Вы действительно хотите использовать ";
                    SettingsPageViewModelMessageTextPert2 = " в качестве языка приложения?";
                    SettingsLanguageTitle = "Язык приложения";
                    SettingsUserTitle = "Пользователь";
                    SettingsLoginTitle = "Войти";
                    SettingsLogoutTitle = "Выйти";
                    SettingsLogoutConfirmationMessage = "Вы уверены, что хотите выйти?";
                    SettingsNotificationsText = "Уведомлять о начале событий";
                    GuideTourTitle = "Экскурсия по приложению";
                    StartGuideTourButtonTitle = "Начать экскурсию";
                    EndGuideTourButtonTitle = "Завершить";
                    ConversationViewModelShowPrevious = "Предыдущие";
                    ConversationViewModelSendText = "Отправить";
                    ChatConnectionError = "Ошибка cоединения с чатом.";
                    ConversationViewModelSendMessageError = "Ошибка отправки сообщения. Пожалуйста, проверьте соединение с интернетом";
                    ConversationHistoryViewModelTitle = "Сообщения";
                    SurveyErrorTitle = "Ошибка!";
                    SurveyErrorMessage = "К сожалению, не удается отправить ответы в данный момент. Пожалуйста, проверьте соединение с интернетом и попробуйте позже";
                    SurveySuccessMessage = "Ответы были успешно отправлены. Спасибо!";
                    SurveyAlreadySubmittedMessage = "Вы уже отправили ответы на эту анкету в прошлом.";
                    SurveySubmitConfirmationMessage = "Вы действительно хотите отправить ответы на анкету? Изменить их в дальнейшем будет невозможно.";
                    // EmailError is the last assignment of the Russian case, while the English
                    // case sets it near the top; the order inside a case has no effect, since all
                    // assignments finish before the switch ends.
                    EmailError = "Не удалось отправить email, настройте учётную запись почты в настройках устройства.";

                    // Leaving the switch continues to the assignment of Language and to forwarding
                    // the code to ViewsStrings.
                    break;

                // The English case has to assign the same set of properties as the Russian one.
                // This is also the branch used whenever the fallback resolves to "en".
                case "en":
                    ApplicationTitle = "Nortaren";
                    AccessManagerNetworkError = "Authentication attempt is failed. Please check your internet connection";
                    AccessManagerQuestionsAccessError = "Unfortunately you can't ask questions, please contact organizators for permitions";
                    AccessManagerFilesAccessError = "Unfortunately you can't access files, please contact organizators for permitions";
                    UnderDevelopment = "This feature is under\u00A0development";
                    // Grammar here is independent of the Russian text. Only placeholders and
                    // leading or trailing spaces are relied on by the code that formats or
                    // concatenates these texts.
                    EmailError = "Could not sent the email, please setup your email account in device settings.";
                    AppointmentProfileTitle = "Appointment";
                    AppointmentRoomsUnavailable = "No available rooms";
                    AppointmentSelectFromList = "Select room";
                    AppointmentSelectMeetingPlace = "Please select a room";
                    AppointmentSelectMeetingDate = "Please select date";
                    AppointmentSelectMeetingTimeTitle = "Meeting time";
                    AppointmentSelectMeetingTimeSubtitle = "Meeting duration is 30 minutes";
                    AppointmentAccept = "Appointment confirmation";
                    AppointmentAcceptSuccess = "Appointment confirmed successfully";
                    AppointmentAcceptFailure = "Error occurred during appointment confirmation";
                    AppointmentCreate = "Schedule an appointment";
                    AppointmentCreateSuccess = "Appointment scheduled successfully";
                    AppointmentCreateFailure = "Error occurred during appointment scheduling";
                    AppointmentShureText = "Are you shure?";
                    AppointmentDecline = "Appointment rejection";
                    AppointmentDeclineSuccess = "Appointment rejected successfully";
                    AppointmentDeclineFailure = "Error occurred during appointment rejection";
                    AppointmentCancel = "Appointment cancelation";
                    AppointmentCancelSuccess = "Appointment canceled successfully";
                    AppointmentCancelFailure = "Error occurred during appointment cancelation";
                    AppointmentGetAvailableRooms = "Loading available rooms";
                    AppointmentGetAvailableRoomsFailure = "Error occurred during available rooms loading";
                    AppointmentsEmpty = "There are no appointments";
                    ListYourAppointments = "Your appointments";
                    AppointmentProfileDateLabel = "Appointment date";
                    AppointmentProfileTimeLabel = "Appointment time";
                    AppointmentProfileAddToCalendarLable = "Add appointment to calendar";
                    AppointmentProfilePlaceLable = "Place";
                    AppointmentProfileCommentLable = "Comment";
                    AppointmentProfileCancelButtonTitle = "Cancel invitation";
                    AppointmentProfileSendButtonTitle = "Send invitation";
                    AppointmentProfileAcceptButtonTitle = "Accept invitation";
                    AppointmentProfileDeclineButtonTitle = "Decline invitation";
                    AppointmentListStateApproved = "approved";
                    AppointmentListStateIncoming = "incoming";
                    AppointmentListStateOutgoing = "outgoing";
                    AppointmentListStateDeclined = "canceled";
                    AppointmentListStatePassed = "passed";




                    AskQuestionViewModelReportError = "Error during sending, please try again later.";




                    AskQuestionButtonTitle = "Ask question";

                    QuestionsScreenTitle = "Questions";

                    QuestionsUpdateErrorMessage = "Error occured during questions update, please try again later.";

                    AuthenticationFailedErrorMessage = "Authentication attempt is failed";

                    AuthenticationPassCodeTextStart = "If the code is not entered, this screen will be displayed at startup another";

                    AuthenticationPassCodeTextEnd = "times.";

                    // Used instead of AuthenticationPassCodeTextEnd when the remaining count is
                    // one, giving "another ... more time." rather than "times."
                    AuthenticationPassCodeTextEndSingle = "more time.";

                    AuthenticationPassCodeTextLast = "This screen won't be shown on startup anymore, to enter the passcode you could use application settings.";

                    AuthenticationPassCodeText = "IMPORTANT! Expo-Summit application is intended for multiple events, do not delete it after the end of this Summit – and you will be kept informed about all arrangements in connection with the next Expo-Summits.";

                    AreaDisplayHtmlPageViewModelTitle = "Plan";

                    AreaInfoViewModelAddressLabelTitle = "Show on map";

                    AreaInfoViewModelSubareasTitleSheme = "Plan";

                    AreaInfoViewModelSubareasTitleAreas = "Areas";

                    AreaProfilePageViewModelTitle = "Area";

                    AreasListPageViewModelTitle = "Areas";

                    MapViewModelStaticTitle = "Map";

                    MapViewModelTitle = "Areas";

                    MapViewModelMenuTextMap = "Map";

                    MapViewModelMenuTextScheme = "Scheme";

                    ConferenceInCalendar = "Added to calendar";

                    ConferenceIsNotInCalendar = "Add to calendar";
                    CalendarAppMissed = "Please install calendar app to add event";
                    CalendarAddError = "There was an error during adding to calendar";

                    CatalogItemProfilePageViewModelContactsCollectionTitle = "Contacts";

                    CatalogItemProfilePageViewModelLinksTitle = "Links";

                    CatalogPageViewModelStaticTitle = "Catalog";

                    CatalogPageViewModelTitle = "Catalog";

                    ConferenceListViewModelTitle = "Events";

                    ConferenceListViewModelStaticTitle = "Select event";

                    ConferenceListViewModelMessageAbouteDeleteCurrentConference = "Chosen event has been deleted";

                    ConferenceListViewModelSelectConferenceLanguage = "Select language";

                    ExpertsKfAllStaticTitle = "All";

                    ExpertListPageViewModelStaticTitle = "Participants";

                    ExpertListPageViewModelTitle = "Participants";


                    ExpertsGroupedListViewModelTitle = "Participants";

                    ExpertProfilePageViewModelTitle = "Participant";

                    ExpertProfilePageViewModelAddContactPrompt = "Do you really want to add {0} contact to your address book?";
                    ExpertProfilePageViewModelAddContactError = "Can't add contact";
                    ExpertProfilePageViewModelAddContactSuccess = "Contact successfully added";
                    ExpertProfilePageViewModelAddContactIOsAutorizationDenied = "Access to Contacs denied by privacy. Please allow access in settings to add contact";
                    ExpertProfilePageViewModelAddContactFaled = "Unable to add a contact to your address book";
                    ExpertLike = "Like";
                    ExpertLikedFormatString = "Liked";

                    SendExpertMessageViewModelUserFirstName = "Enter your first name";

                    SendExpertMessageViewModelUserEmail = "Enter valid e-mail";

                    SendExpertMessageViewModelMessage = "Your message";

                    SendExpertMessageViewModelReportError = "Error during sending message, please try again later.";

                    SendExpertMessageViewModelShowMessage = "Message sent";

                    SendExpertMessageViewModelQuestion = "Your question";

                    SendExpertMessageViewModelAnonymously = "Anonymously";





                    // Unlike the Russian text, this one has a space after the three newlines; the
                    // {0} app-name placeholder is the same.
                    FileListItemViewModelSendText = "\n\n\n Send from {0} app";

                    FileOpenFailedText = "Unfortunately there is no apps that can open this file type.";

                    FileLoadStartedText = "Loading started.";

                    FileLoadedText = "";

                    FileLoadingText = "Loading...";




                    PartnersPageViewModelStaticTitle = "Partners";

                    InfoPagesViewModelStaticTitle = "Info";

                    InfoPagesViewModelStaticPartnersTitle = "Partners";

                    InfoPagesViewModelTitle = "Info";

                    NewsListPageViewModelStaticTitle = "Expo-Summit Live";

                    NewsListPageViewModelTitle = "Expo-Summit Live";

                    NewsListPageViewModelAddNews = "Write";

                    NewsListPageViewModelAddPhoto = "Add news";

                    NewsListPageViewModelShowMessage = "Error during getting news. Please check internet connection.";

                    NewsListPageEmpty = "No items found";

                    SendNewsViewModelUserFirstName = "Enter your name";

                    SendNewsViewModelMessage = "Enter your message";

                    SendNewsViewModelPhotoName = "Your comment";

                    SendNewsViewModelPhoto = "Upload photo or enter your comment";

                    SendNewsViewModelReportError = "Error during sending news, please try again later";

                    SendNewsViewModelShowMessage = "Your comment has been sent successfully";

                    NewsProfilePageViewModelGoLink = "Read more...";

                    SendViaTwitter = "Publish to Twitter";

                    TwitterLengthLeft = "Symbols left: ";

                    TwitterLoginError = "Please add Twitter account in system settings";

                    TwitterThanksMessage = "Thank you! Your news will appear in a few minutes .";

                    PanoramaExpertsViewModelTitle = "participants";

                    PanoramaFavoritesEventsViewModelTitle = "favorites";

                    PanoramaMenuViewModelTitle = "menu";

                    PanoramaSoonEventsViewModelTitleSoon = "soon";

                    PanoramaSoonEventsViewModelTitleProgram = "program";

                    HomeViewExpertsButton = "all {0}";

                    EventProfilePageUpdateQuestionsError = "Error during getting questions. Please check internet connection.";

                    EventProfilePageViewModelExpertsListSubheader = "Experts";

                    EventProfilePageViewModelEventsListSubheader = "Events";

                    EventProfilePageViewModelFilesCollectionTitle = "Attachments";

                    EventProfilePageViewModelTitle = "Event";

                    EventProfilePageQuestionsViewModelTitle = "Questions";

                    EventsDateListViewModelEventsListSubheader = "Events";





                    NoteViewModelStaticTitle = "Note";

                    NotesButtonDoneTitle = "Done";

                    NotesExportButtonTitle = "Export";

                    NoteCreateButtonTitle = "Create";

                    NotesButtonChangeTitle = "Change";

                    NotesListPageViewModelStaticTitle = "Notes";

                    NotesDigestGenerationTitle = "Digest generation...";

                    GoToLinkedButtonTitle = "Go to item";

                    NoteSendToEmailButtonTitle = "Send";

                    NotesEmpty = "Here are your notes";

                    NoteItemNotFound = "Not linked";

                    AddNote = "Add note";
                    EventsListPageViewModelStaticTitle = "Agenda";

                    EventsListPageViewModelTitle = "Agenda";

                    EventsListPageViewModelFavoritesTitle = "Favorites";



                    ProgramEmpty = "No items found";

                    FavoriteEmpty = "It will display\nyour favorite events";

                    ExpertsEmpty = "No items found";

                    // The English text pluralises by placing "s" straight after {0}, so the
                    // substituted word must be a singular noun.
                    FavoriteExpertsEmpty = "You have not added\nany {0}s to favorites";

                    CatalogEmpty = "There are no items";

                    CatalogFavoritesEmpty = "You have not added\nany items to favorites";

                    CompatibilityEmpty = "Here is the list of participants,\nthose closest to you with the same interests.\n\n" +
                    "To find out who it is:\nadd a \"Favorites\" events and participants.";

                    MessagesEmpty = "There are no messages";

                    TextShare = "Share";

                    SharePatternText = "I'm going to ";

                    EventsListPageViewModelAllTagTitle = "All";

                    LoadingPageViewModelReportError = "Couldn't load data, it may be network error. Try again?";
                    LoadingPageViewModelChangeLanguageError = "Couldn't load data for selected language. Try again?";
                    LoadingPageViewModelSelectConferenceLanguage = "Select language";
                    SettingsPageViewModelStaticTitle = "Settings";
                    // Pert1 ends with a space and Pert2 starts with one, matching the Russian
                    // halves, so a language name concatenated between them is spaced correctly.
                    SettingsPageViewModelMessageTextPert1 = "Do you really want to use ";
                    SettingsPageViewModelMessageTextPert2 = " in this application?";
                    SettingsLanguageTitle = "Application language";
                    SettingsUserTitle = "User";
                    SettingsLoginTitle = "Login";
                    SettingsLogoutTitle = "Sign out";
                    SettingsLogoutConfirmationMessage = "Are you sure to sign out and unlink profile?";
                    SettingsNotificationsText = "Notification about beginning of your favorite events";
                    GuideTourTitle = "Guide Tour";
                    StartGuideTourButtonTitle = "Start Tour";
                    EndGuideTourButtonTitle = "End Tour";
                    ConversationViewModelShowPrevious = "Show previous";
                    ConversationViewModelSendText = "Send";
                    ChatConnectionError = "Chat service connection error";
                    ConversationViewModelSendMessageError = "Error during sending message, please check your internet connection";
                    ConversationHistoryViewModelTitle = "Messages";
                    SurveyErrorTitle = "Error!";
                    SurveyErrorMessage = "Unfortunately, there was an error with sending the answers. Please check your internet connection and try again later";
                    SurveySuccessMessage = "Your answers were successfully sent. Thank you!";
                    SurveyAlreadySubmittedMessage = "You have already submitted the survey in the past.";
                    SurveySubmitConfirmationMessage = "Are you sure to submit survey replies?";
                    // Like the Russian break, this continues to recording the language and
                    // forwarding it.
                    break;

                // Reached only when the code is neither "ru" nor "en", which happens when the
                // supported list holds other codes. The call re-applies the first supported code
                // and returns at once, so Language and ViewsStrings are set by that inner call,
                // not by this one.
                default:
                    SetStringsLanguage (languages.FirstOrDefault ());
                    return;
            }
        
            // Runs only after a "ru" or "en" case, so Language always ends as one of those two
            // codes.
            Language = language;

            // Forwarding happens only when a second text set has been attached. It gets the
            // normalised code, so "en-US" reaches it as "en".
            if (ViewsStrings != null) {
                ViewsStrings.SetStringsLanguage (language);
            }
        }
    }
}
