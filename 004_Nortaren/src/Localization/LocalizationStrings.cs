/*
 * Holds every interface string of the app as a settable property and fills them all in Russian or
 * English. A single shared instance is created on the first read of Instance. Its constructor
 * takes the language from the saved setting, or else from the current thread culture.
 * SetStringsLanguage cuts a culture code down to the part before the first dash and falls back to
 * the first supported language when that part is not supported. It then overwrites every string,
 * records the chosen code in Language and passes the same code on to ViewsStrings when one is
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortaren.Mobile.Core.BL;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL.Contracts;
using System.Threading;
using Nortaren.Mobile.Core;

namespace Nortaren.Localization
{
    public class LocalizationStrings
        : ILocalizationStrings
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read.
        /// </summary>
        private static LocalizationStrings instance;

        /// <summary>
        /// Private, so Instance is the only way to get the strings. A saved choice wins over the
        /// device culture, and the early return keeps the culture lookup from overwriting it.
        /// </summary>
        private LocalizationStrings()
        {
            // IsNullOrWhiteSpace treats null, empty and all-space values alike as no saved choice,
            // which also keeps such values away from the Split in SetStringsLanguage.
            if (!String.IsNullOrWhiteSpace(SettingManager.SelectedLanguage))
            {
                SetStringsLanguage(SettingManager.SelectedLanguage);
                return;
            }

            // TwoLetterISOLanguageName gives a bare code such as ru or en, which
            // SetStringsLanguage then checks against the supported list.
            string language = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            SetStringsLanguage(language);
        }

        /// <summary>
        /// Creates the one shared instance on the first read and returns that same instance on
        /// every later read. BaseViewModel hands it to all view models through its
        /// LocalizationStrings property.
        /// </summary>
        public static LocalizationStrings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LocalizationStrings();
                }

                return instance;
            }
        }

        /// <summary>
        /// The two-letter code actually applied by the last completed SetStringsLanguage call. It
        /// differs from the requested value when that value was not supported: a request for de-DE
        /// ends with Language set to the first supported code.
        /// </summary>
        public String Language
        {
            get;
            set;
        }

        /// <summary>
        /// Same text in both languages; DisplayHtmlPageViewModel inserts it into
        /// FileListItemViewModelSendText for the mail footer.
        /// </summary>
        public String ApplicationTitle
        {
            get;
            set;
        }

        public String AreaDisplayHtmlPageViewModelTitle
        {
            get;
            set;
        }

        public String AreaInfoViewModelAddressLabelTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Both languages reuse the same word here as in AreaDisplayHtmlPageViewModelTitle: the
        /// Russian word for scheme, and Plan in English.
        /// </summary>
        public String AreaInfoViewModelSubareasTitleSheme
        {
            get;
            set;
        }

        public String AreaInfoViewModelSubareasTitleAreas
        {
            get;
            set;
        }

        public String AreaProfilePageViewModelTitle
        {
            get;
            set;
        }

        public String AreasListPageViewModelTitle
        {
            get;
            set;
        }

        /// <summary>
        /// The static and non-static map titles hold different text: in English, Map for this one
        /// and Areas for MapViewModelTitle.
        /// </summary>
        public String MapViewModelStaticTitle
        {
            get;
            set;
        }

        public String MapViewModelTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Map and scheme menu labels; in English this scheme label reads Scheme, while the other
        /// plan titles read Plan.
        /// </summary>
        public String MapViewModelMenuTextMap
        {
            get;
            set;
        }

        public String MapViewModelMenuTextScheme
        {
            get;
            set;
        }
            
        public String CatalogItemProfilePageViewModelContactsCollectionTitle
        {
            get;
            set;
        }

        public String CatalogItemProfilePageViewModelLinksTitle
        {
            get;
            set;
        }

        public String CatalogPageViewModelStaticTitle
        {
            get;
            set;
        }

        public String CatalogPageViewModelTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike most static/non-static pairs, which carry the same text, here the static title is
        /// the longer prompt (Select event) and this one is the short Events.
        /// </summary>
        public String ConferenceListViewModelTitle
        {
            get;
            set;
        }

        public String ConferenceListViewModelStaticTitle
        {
            get;
            set;
        }

        public String ConferenceListViewModelMessageAbouteDeleteCurrentConference
        {
            get;
            set;
        }

        /// <summary>
        /// Two language-selection texts exist, this one and
        /// LoadingPageViewModelSelectConferenceLanguage. In English both read Select language; in
        /// Russian they differ.
        /// </summary>
        public String ConferenceListViewModelSelectConferenceLanguage
        {
            get;
            set;
        }

        public String ExpertListPageViewModelStaticTitle
        {
            get;
            set;
        }

        public String ExpertListPageViewModelTitle
        {
            get;
            set;
        }

        /// <summary>
        /// In English this matches the participants titles; in Russian it uses a different word
        /// from ExpertListPageViewModelTitle.
        /// </summary>
        public String ExpertsGroupedListViewModelTitle
        {
            get;
            set;
        }

        public String ExpertProfilePageViewModelTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Composite format string with one {0} slot. Callers must pass exactly one argument to
        /// string.Format, and any literal braces added to the text would need doubling.
        /// </summary>
        public String ExpertProfilePageViewModelAddContactPrompt
        {
            get;
            set;
        }

        public String ExpertProfilePageViewModelAddContactError
        {
            get;
            set;
        }

        public String ExpertProfilePageViewModelAddContactSuccess
        {
            get;
            set;
        }

        public String ExpertProfilePageViewModelAddContactIOsAutorizationDenied
        {
            get;
            set;
        }

        public String ExpertProfilePageViewModelAddContactFaled
        {
            get;
            set;
        }

        public String SendExpertMessageViewModelUserFirstName
        {
            get;
            set;
        }

        public String SendExpertMessageViewModelUserEmail
        {
            get;
            set;
        }

        public String SendExpertMessageViewModelMessage
        {
            get;
            set;
        }

        public String SendExpertMessageViewModelReportError
        {
            get;
            set;
        }

        public String SendExpertMessageViewModelShowMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Mail body footer. The three leading newlines keep it apart from any text above it, and
        /// {0} receives ApplicationTitle when DisplayHtmlPageViewModel composes a mailto message.
        /// With the English text, the body becomes three line breaks followed by " Send from
        /// Nortaren app".
        /// </summary>
        public String FileListItemViewModelSendText
        {
            get;
            set;
        }

        public String PartnersPageViewModelStaticTitle
        {
            get;
            set;
        }

        public String InfoPagesViewModelStaticTitle
        {
            get;
            set;
        }

        public String InfoPagesViewModelStaticPartnersTitle
        {
            get;
            set;
        }

        public String InfoPagesViewModelTitle
        {
            get;
            set;
        }

        public String NewsListPageViewModelStaticTitle
        {
            get;
            set;
        }

        public String NewsListPageViewModelTitle
        {
            get;
            set;
        }

        public String NewsListPageViewModelShowMessage
        {
            get;
            set;
        }

        public String SendNewsViewModelUserFirstName
        {
            get;
            set;
        }

        public String SendNewsViewModelMessage
        {
            get;
            set;
        }

        public String SendNewsViewModelReportError
        {
            get;
            set;
        }

        public String SendNewsViewModelShowMessage
        {
            get;
            set;
        }

        public String NewsProfilePageViewModelGoLink
        {
            get;
            set;
        }

        /// <summary>
        /// The Panorama titles are lower case in both languages, unlike the page titles.
        /// </summary>
        public String PanoramaExpertsViewModelTitle
        {
            get;
            set;
        }

        public String PanoramaFavoritesEventsViewModelTitle
        {
            get;
            set;
        }

        public String PanoramaMenuViewModelTitle
        {
            get;
            set;
        }

        public String PanoramaSoonEventsViewModelTitleSoon
        {
            get;
            set;
        }

        public String PanoramaSoonEventsViewModelTitleProgram
        {
            get;
            set;
        }

        /// <summary>
        /// Format string with one {0} slot; formatted with participants, the English text becomes
        /// all participants.
        /// </summary>
        public String HomeViewExpertsButton
        {
            get;
            set;
        }

        public String EventProfilePageViewModelExpertsListSubheader
        {
            get;
            set;
        }

        public String EventProfilePageViewModelEventsListSubheader
        {
            get;
            set;
        }

        public String EventProfilePageViewModelFilesCollectionTitle
        {
            get;
            set;
        }

        public String EventProfilePageViewModelTitle
        {
            get;
            set;
        }

        public String EventsDateListViewModelEventsListSubheader
        {
            get;
            set;
        }

        public String EventsListPageViewModelStaticTitle
        {
            get;
            set;
        }

        /// <summary>
        /// In English the program titles read Agenda, while PanoramaSoonEventsViewModelTitleProgram
        /// reads program.
        /// </summary>
        public String EventsListPageViewModelTitle
        {
            get;
            set;
        }

        public String EventsListPageViewModelAllTagTitle
        {
            get;
            set;
        }

        public String ProgramEmpty
        {
            get;
            set;
        }

        /// <summary>
        /// Contains a \n, so the empty-favourites text shows on two lines in either language.
        /// </summary>
        public String FavoriteEmpty
        {
            get;
            set;
        }

        public String LoadingPageViewModelReportError
        {
            get;
            set;
        }

        /// <summary>
        /// Worded as a yes/no question in both languages, so it fits a prompt that returns a bool,
        /// such as ShowPrompt in BaseViewModel.
        /// </summary>
        public String LoadingPageViewModelChangeLanguageError
        {
            get;
            set;
        }

        public String LoadingPageViewModelSelectConferenceLanguage
        {
            get;
            set;
        }

        public String SettingsPageViewModelStaticTitle
        {
            get;
            set;
        }

        /// <summary>
        /// First half of a confirmation sentence. It ends with a space and Pert2 starts with one,
        /// so the caller puts a language name between them: in English, "Do you really want to use
        /// Russian in this application?"
        /// </summary>
        public String SettingsPageViewModelMessageTextPert1
        {
            get;
            set;
        }

        public String SettingsPageViewModelMessageTextPert2
        {
            get;
            set;
        }

        /// <summary>
        /// Optional second string set that receives every language change made here. It is assigned
        /// from outside, so it is still null while the constructor runs, and the first language
        /// choice is not passed on to it.
        /// </summary>
        public ILocalizationStrings ViewsStrings
        {
            get;
            set;
        }

        /// <summary>
        /// Applies a language: from a culture code such as en-US it keeps en and checks that
        /// against the first parts of ApplicationConstants.SupportedLanguage. It then assigns every
        /// string property for the chosen language.
        /// </summary>
        public void SetStringsLanguage(String language)
        {
            // Keeps only the text before the first dash: en-US gives en, and ru stays ru. Because
            // of RemoveEmptyEntries, an input made only of dashes leaves no element, and
            // ElementAt(0) throws.
            language = language.Split(new char[]{ '-' }, StringSplitOptions.RemoveEmptyEntries).ElementAt(0);
            // Built fresh on every call from SupportedLanguage and cut down the same way, so
            // entries ru-RU and en-US become ru and en, in their original order.
            List<string> supportedLanguages = new List<string>();
            foreach (var lang in ApplicationConstants.SupportedLanguage)
            {
                var splited = lang.Split(new char[]{ '-' }, StringSplitOptions.RemoveEmptyEntries);
                supportedLanguages.Add(splited.ElementAt(0));
            }

            // An unsupported code is replaced by the first supported one: with supported entries
            // ru-RU and en-US, an input of de becomes ru.
            if (!supportedLanguages.Contains(language))
            {
                // FirstOrDefault gives null when SupportedLanguage is empty; no case matches null,
                // so control reaches the default branch.
                language = supportedLanguages.FirstOrDefault(); 
            }
            switch (language)
            {
                // Every property must be assigned both here and in the en block. A property left
                // out of one block would keep the previous language's text after a switch.
                case "ru":
                    this.ApplicationTitle = "Nortaren";
                    this.AreaDisplayHtmlPageViewModelTitle = "Схема";
                    this.AreaInfoViewModelAddressLabelTitle = "Показать на карте";
                    this.AreaInfoViewModelSubareasTitleSheme = "Схема";
                    this.AreaInfoViewModelSubareasTitleAreas = "Площадки";
                    this.AreaProfilePageViewModelTitle = "Площадка";
                    this.AreasListPageViewModelTitle = "Площадки";
                    this.MapViewModelStaticTitle = "Карта";
                    this.MapViewModelTitle = "Площадки";
                    this.MapViewModelMenuTextMap = "Карта";
                    this.MapViewModelMenuTextScheme = "Схема";
                    this.CatalogItemProfilePageViewModelContactsCollectionTitle = "Контакты";
                    this.CatalogItemProfilePageViewModelLinksTitle = "Ссылки";
                    this.CatalogPageViewModelStaticTitle = "Каталог";
                    this.CatalogPageViewModelTitle = "Каталог";
                    this.ConferenceListViewModelTitle = "Мероприятия";
                    this.ConferenceListViewModelStaticTitle = "Выберете мероприятие";
                    this.ConferenceListViewModelMessageAbouteDeleteCurrentConference = "Выбранное мероприятие было удалено";
                    this.ConferenceListViewModelSelectConferenceLanguage = "Выберите язык";
                    this.ExpertListPageViewModelStaticTitle = "Участники";
                    this.ExpertListPageViewModelTitle = "Участники";
                    this.ExpertsGroupedListViewModelTitle = "Эксперты";
                    this.ExpertProfilePageViewModelTitle = "Эксперт";
                    this.ExpertProfilePageViewModelAddContactPrompt = "Вы действительно хотите добавить контакты {0} в адресную книгу?";
                    this.ExpertProfilePageViewModelAddContactError = "Ошибка при добавлении контакта";
                    this.ExpertProfilePageViewModelAddContactSuccess = "Контакт добавлен";
                    this.ExpertProfilePageViewModelAddContactIOsAutorizationDenied = "Доступ к адресной книге запещен настройками приватности. Разрешите доступ в настройках, что бы добавить контакт";
                    this.ExpertProfilePageViewModelAddContactFaled = "Не удалось добавить контант в адресную книгу";
                    this.SendExpertMessageViewModelUserFirstName = "Введите Имя";
                    this.SendExpertMessageViewModelUserEmail = "Введите правильный e-mail";
                    this.SendExpertMessageViewModelMessage = "Ваш комментарий";
                    this.SendExpertMessageViewModelReportError = "Ошибка отправки сообщения, пожалуйста попробуйте позже";
                    this.SendExpertMessageViewModelShowMessage = "Сообщение отправлено";
                    this.FileListItemViewModelSendText = "\n\n\nОтправлено из приложения {0}";
                    this.PartnersPageViewModelStaticTitle = "Партнёры";
                    this.InfoPagesViewModelStaticTitle = "Информация";
                    this.InfoPagesViewModelStaticPartnersTitle = "Партнёры";
                    this.InfoPagesViewModelTitle = "Инфо";
                    this.NewsListPageViewModelStaticTitle = "Новости";
                    this.NewsListPageViewModelTitle = "Новости";
                    this.NewsListPageViewModelShowMessage = "Не удалось обновить новости. Проверьте подключение к интернету.";
                    this.SendNewsViewModelUserFirstName = "Введите ваше имя";
                    this.SendNewsViewModelMessage = "Введите ваше сообщение";
                    this.SendNewsViewModelReportError = "Ошибка отправки новости, пожалуйста попробуйте позже";
                    this.SendNewsViewModelShowMessage = "Новость успешно отправлена";
                    this.NewsProfilePageViewModelGoLink = "Перейти на сайт...";
                    this.PanoramaExpertsViewModelTitle = "участники";
                    this.PanoramaFavoritesEventsViewModelTitle = "избранное";
                    this.PanoramaMenuViewModelTitle = "меню";
                    this.PanoramaSoonEventsViewModelTitleSoon = "ближайшее";
                    this.PanoramaSoonEventsViewModelTitleProgram = "программа";
                    this.HomeViewExpertsButton = "все {0}";
                    this.EventProfilePageViewModelExpertsListSubheader = "Эксперты";
                    this.EventProfilePageViewModelEventsListSubheader = "События";
                    this.EventProfilePageViewModelFilesCollectionTitle = "Материалы";
                    this.EventProfilePageViewModelTitle = "Сессия";
                    this.EventsDateListViewModelEventsListSubheader = "События";
                    this.EventsListPageViewModelStaticTitle = "Программа";
                    this.EventsListPageViewModelTitle = "Программа";
                    this.ProgramEmpty = "Элементы не найдены.";
                    this.FavoriteEmpty = "Здесь будут отображаться\nваши избранные события.";
                    this.EventsListPageViewModelAllTagTitle = "Все";

                    this.LoadingPageViewModelReportError = "Проверьте соединение с интернетом";
                    this.LoadingPageViewModelChangeLanguageError = "Не удаётся загрузить данные для выбранного языка. Повторить попытку?";
                    this.LoadingPageViewModelSelectConferenceLanguage = "Выберите язык загружаемого мероприятия";

                    this.SettingsPageViewModelStaticTitle = "Настройки";
                    this.SettingsPageViewModelMessageTextPert1 = "Вы действительно хотите использовать ";
                    this.SettingsPageViewModelMessageTextPert2 = " в качестве языка приложения?";
                    break;
                // Mirror of the ru block, with the same properties in the same order; new strings
                // must be added to both blocks.
                case "en":
                    this.ApplicationTitle = "Nortaren";
                    this.AreaDisplayHtmlPageViewModelTitle = "Plan";
                    this.AreaInfoViewModelAddressLabelTitle = "Show on map";
                    this.AreaInfoViewModelSubareasTitleSheme = "Plan";
                    this.AreaInfoViewModelSubareasTitleAreas = "Areas";
                    this.AreaProfilePageViewModelTitle = "Area";
                    this.AreasListPageViewModelTitle = "Areas";
                    this.MapViewModelStaticTitle = "Map";
                    this.MapViewModelTitle = "Areas";
                    this.MapViewModelMenuTextMap = "Map";
                    this.MapViewModelMenuTextScheme = "Scheme";
                    this.CatalogItemProfilePageViewModelContactsCollectionTitle = "Contacts";
                    this.CatalogItemProfilePageViewModelLinksTitle = "Links";
                    this.CatalogPageViewModelStaticTitle = "Catalog";
                    this.CatalogPageViewModelTitle = "Catalog";
                    this.ConferenceListViewModelTitle = "Events";
                    this.ConferenceListViewModelStaticTitle = "Select event";
                    this.ConferenceListViewModelMessageAbouteDeleteCurrentConference = "Chosen event has been deleted";
                    this.ConferenceListViewModelSelectConferenceLanguage = "Select language";
                    this.ExpertListPageViewModelStaticTitle = "Participants";
                    this.ExpertListPageViewModelTitle = "Participants";
                    this.ExpertsGroupedListViewModelTitle = "Participants";
                    this.ExpertProfilePageViewModelTitle = "Participant";
                    this.ExpertProfilePageViewModelAddContactPrompt = "Do you really want to add {0} contact to your address book?";
                    this.ExpertProfilePageViewModelAddContactError = "Can't add contact";
                    this.ExpertProfilePageViewModelAddContactSuccess = "Contact successfully added";
                    this.ExpertProfilePageViewModelAddContactIOsAutorizationDenied = "Access to Contacs denied by privacy. Please allow access in settings to add contact";
                    this.ExpertProfilePageViewModelAddContactFaled = "Unable to add a contact to your address book";
                    this.SendExpertMessageViewModelUserFirstName = "Enter your first name";
                    this.SendExpertMessageViewModelUserEmail = "Enter valid e-mail";
                    this.SendExpertMessageViewModelMessage = "Your message";
                    this.SendExpertMessageViewModelReportError = "Error during sending message, please try again later.";
                    this.SendExpertMessageViewModelShowMessage = "Message sent";
                    this.FileListItemViewModelSendText = "\n\n\n Send from {0} app";
                    this.PartnersPageViewModelStaticTitle = "Partners";
                    this.InfoPagesViewModelStaticTitle = "Info";
                    this.InfoPagesViewModelStaticPartnersTitle = "Partners";
                    this.InfoPagesViewModelTitle = "Info";
                    this.NewsListPageViewModelStaticTitle = "News";
                    this.NewsListPageViewModelTitle = "News";
                    this.NewsListPageViewModelShowMessage = "Error during getting news. Please check internet connection.";
                    this.SendNewsViewModelUserFirstName = "Enter your name";
                    this.SendNewsViewModelMessage = "Enter your message";
                    this.SendNewsViewModelReportError = "Error during sending news, please try again later";
                    this.SendNewsViewModelShowMessage = "News sent";
                    this.NewsProfilePageViewModelGoLink = "Read more...";
                    this.PanoramaExpertsViewModelTitle = "participants";
                    this.PanoramaFavoritesEventsViewModelTitle = "favorites";
                    this.PanoramaMenuViewModelTitle = "menu";
                    this.PanoramaSoonEventsViewModelTitleSoon = "soon";
                    this.PanoramaSoonEventsViewModelTitleProgram = "program";
                    this.HomeViewExpertsButton = "all {0}";
                    this.EventProfilePageViewModelExpertsListSubheader = "Experts";
                    this.EventProfilePageViewModelEventsListSubheader = "Events";
                    this.EventProfilePageViewModelFilesCollectionTitle = "Attachments";
                    this.EventProfilePageViewModelTitle = "Event";
                    this.EventsDateListViewModelEventsListSubheader = "Events";
                    this.EventsListPageViewModelStaticTitle = "Agenda";
                    this.EventsListPageViewModelTitle = "Agenda";
                    this.ProgramEmpty = "No items found";
                    this.FavoriteEmpty = "Your favorite events\nwill be displayed here.";
                    this.EventsListPageViewModelAllTagTitle = "All";

                    this.LoadingPageViewModelReportError = "Please check your internet connection";
                    this.LoadingPageViewModelChangeLanguageError = "Couldn't load data for selected language. Try again?";
                    this.LoadingPageViewModelSelectConferenceLanguage = "Select language";

                    this.SettingsPageViewModelStaticTitle = "Settings";
                    this.SettingsPageViewModelMessageTextPert1 = "Do you really want to use ";
                    this.SettingsPageViewModelMessageTextPert2 = " in this application?";
                    break;
                // Reached when even the first supported code has no block here. The method calls
                // itself with that code and returns, leaving Language and ViewsStrings to the
                // inner call. This ends only when the first supported code reduces to ru or en;
                // otherwise the inner call lands here again with the same value.
                default:
                    this.SetStringsLanguage(supportedLanguages.FirstOrDefault());
                    language = supportedLanguages.FirstOrDefault();
                    return;
            }

            // Set only after a language block has run, so Language always names a code whose
            // strings are loaded.
            this.Language = language; 

            // Passes on the resolved code, not the raw argument, so ViewsStrings receives ru for
            // an input of ru-RU.
            if(this.ViewsStrings != null) { 
                this.ViewsStrings.SetStringsLanguage(language); 
            }
        }
    }
}
