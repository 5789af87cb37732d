/*
 * Holds the shared interface texts as string properties and fills them for one language at a time.
 * SetStringsLanguage takes a language code, records LanguageName and calls SetRussianLanguage or
 * SetEnglishLanguage. Both of those methods assign the same set of properties, so moving between
 * "ru" and "en" overwrites every text. Any other code, including "RU" or an empty string, changes
 * nothing, and the texts stay null if no language was set before. Derived classes can override all
 * three methods to add texts of their own.
 */
using System;

namespace Nortaren.Localization
{
    public class ViewLocalizationBase : ILocalizationStrings
    {
        #region Basic Properties

        /// <summary>
        /// Stays null until SetStringsLanguage receives "ru" or "en".
        /// </summary>
        public string LanguageName { get; private set; }

		// сюда добавляем тексты

		#region LocalizationStrings implementation

		// авторизация

    	public string AuthenticationViewHeader { get; set; }

        /// <summary>
        /// This text and the other private-set texts can only be assigned by this class's own
        /// methods. An override of SetEnglishLanguage or SetRussianLanguage that skips the base
        /// call therefore leaves them unset.
        /// </summary>
        public string AuthenticationUserNameHint { get; private set; }

        public string AuthenticationPasswordHint { get; private set; }

    	public string AuthenticationPassCodeText { get; set; }

        public string AuthenticationUserNamePasswordText { get; private set; }

		/// <summary>
		/// The same in every language, with a leading space like the user-name and password hints.
		/// </summary>
		public string AuthenticationPassCodeHint { get { return " AppID";} }

    	public string AuthenticationPassCodeText1 { get; set; }

        public string AuthenticationInfoText
        {
            // Email and phone are both empty, so the join gives the start text followed by two
            // line breaks. In English that is "Ask about registration at:" + NewLine + NewLine.
            get { return string.Join (Environment.NewLine, this.AuthenticationInfoStart, AuthenticationInfoEmail, AuthenticationInfoPhone); }
        }

        public string AuthenticationInfoStart { get; private set; }

        /// <summary>
        /// A constant empty text that does not depend on the chosen language.
        /// </summary>
        public string AuthenticationInfoEmail { get { return ""; } }

		public string AuthenticationInfoPhone { get { return "";} }

    	public string AuthenticationAunthenticateButtonText { get; set; }

    	public string AuthenticationSkipButtonText { get; set; }



        public string CommonDelete { get; private set; }

		public string DoneButton { get; set; }

        public string ExpertInfoControlAppointment { get; private set; }

        public string ExpertInfoControlQuestion { get; private set; }
        
		public string LoadingPageViewErrorConnect { get; set; }

		public string LoadingPageViewLoadingText { get; set; }

		public string LoadingPageViewLoadedText { get; set; }

		public string LoadingNextButtonText { get; set; }

		public string LoadingStartButtonText { get; set; }

		public string EndGuideTourButtonTitle { get; set; }

		public string SurveyEnterYourTextHere { get; set; }

		public string SurveyPrevious { get; set; }

		public string SurveyNext { get; set; }

		public string SurveySend { get; set; }

		public string SurveySending { get; set; }

		public string SurveySendNotes { get; set; }

		public string SurveyQuestionTitle { get; set; }

		public string SurveyWriteHere { get; set; }

    	public string SurveyFinish { get; set; }
        #endregion

		#endregion

		public virtual void SetStringsLanguage(string language)
		{
			switch (language) 
			{
				case "ru":
					LanguageName = "Russian";
					SetRussianLanguage ();
					break;
				case "en":
					LanguageName = "English";
					SetEnglishLanguage ();
					break;
				default:
					break;
			}

		}
		/// <summary>
		/// Assigns every settable text of this class. Each line sets a separate property, so the
		/// order of the lines has no effect.
		/// </summary>
		protected virtual void SetEnglishLanguage()
		{
			// авторизация

			#region LocalizationStrings implementation
			AuthenticationViewHeader = "Enter your ID";

			AuthenticationPassCodeText = "Enter your personal ID specified in your e-ticket for registration (6 digits).";

			AuthenticationUserNameHint = " User Name";

			AuthenticationPasswordHint = " Password";

			AuthenticationUserNamePasswordText = "or";

			AuthenticationPassCodeText1 = "Аuthenticated users have access to special application features.";

			AuthenticationInfoStart = "Ask about registration at:";

			AuthenticationAunthenticateButtonText = "Login";

			AuthenticationSkipButtonText = "Skip Authentication";

			CommonDelete = "Delete";

			DoneButton = "Done";

			ExpertInfoControlAppointment = "Schedule an appointment";

			ExpertInfoControlQuestion = "Send message";

			// The "\n" splits the message over two lines.
			LoadingPageViewErrorConnect = "Couldn't load data.\nPlease try again later.";

			LoadingPageViewLoadingText = "Loading";

			LoadingPageViewLoadedText = "Loading completed";

			LoadingNextButtonText = "Next";

			LoadingStartButtonText = "Start";

			EndGuideTourButtonTitle = "End Tour";

			SurveyEnterYourTextHere = "Enter your answer here";

			SurveyPrevious = "Previous";

			SurveyNext = "Next";

			SurveySend = "Submit";

			SurveySending = "Sending";

			// The escaped quotes make the message show the button label in quotation marks.
			SurveySendNotes = "Please press the \"Submit\" button, if you are sure everything is filled in correctly. You will not be able to edit answers after submit.";;

			// A format string with two placeholders: string.Format(SurveyQuestionTitle, 2, 5)
			// gives "Question #2 of 5".
			SurveyQuestionTitle = "Question #{0} of {1}";

			SurveyWriteHere = "Write down here";

			SurveyFinish = "Finish";
			#endregion

		}
		/// <summary>
		/// Assigns Russian texts to the same properties as SetEnglishLanguage, so either method
		/// fully replaces the values the other set.
		/// </summary>
		protected virtual void SetRussianLanguage()
		{
			// авторизация

			#region LocalizationStrings implementation
			AuthenticationViewHeader = "Введите Ваш ID";
							
			AuthenticationPassCodeText = "Для регистрации нужно ввести личный ID, указанный в Вашем именном электронном билете (6 цифр).";
			
			AuthenticationUserNameHint = " Логин";
			
			AuthenticationPasswordHint = " Пароль";
			
			AuthenticationUserNamePasswordText = "или";
							
			AuthenticationPassCodeText1 = "Для авторизованных пользователей доступны специальные возможности приложения.";

			AuthenticationInfoStart = "По вопросам регистрации:";

			AuthenticationAunthenticateButtonText = "Войти";

			AuthenticationSkipButtonText = "Войти без авторизации";

            CommonDelete = "Удалить";

			DoneButton = "Готово";

			ExpertInfoControlAppointment = "Назначить встречу";

			ExpertInfoControlQuestion = "Написать сообщение";

			LoadingPageViewErrorConnect = "Не удалось загрузить данные.\nПовторите попытку позже.";

			LoadingPageViewLoadingText = "Обновление данных";

			LoadingPageViewLoadedText = "Данные загружены";

			LoadingNextButtonText = "Далее";

			LoadingStartButtonText = "Начать";

			EndGuideTourButtonTitle = "Завершить";

			SurveyEnterYourTextHere = "Введите свой ответ";

			SurveyPrevious = "Назад";

			SurveyNext = "Далее";

			SurveySend = "Отправить";

			SurveySending = "Отправка";

			SurveySendNotes = "Пожалуйста, нажмите кнопку \"Отправить\", если вы уверены в правильности заполнения. Отредактировать ответы после этого будет невозможно.";;

			// Uses the same two placeholders as the English title; with 2 and 5 it gives "Вопрос
			// №2 из 5".
			SurveyQuestionTitle = "Вопрос №{0} из {1}";

			SurveyWriteHere = "Напишите...";

			SurveyFinish = "Готово";
			#endregion
		}
    }
}
