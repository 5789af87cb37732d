/*
 * Turns a parsed survey definition into the UI model: each page becomes a PageUI with a header and
 * one QuestionUI per question, and the question's subtype chooses the control that is built. A
 * page holding only a single SurveyDecorative question is moved out of the page list into
 * ThanksPage. An empty PageUI is always appended as the last page. Page titles are parsed from raw
 * JSON text into language-keyed dictionaries.
 */
using QuaroLin.Nortaren.DataManifest;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Nortaren.ViewModels.Survey
{
    public static class Converter
    {
        public static SurveyUI SurveyUIFromSurvey(Survey survey) {
            SurveyUI surveyUI = new SurveyUI();
            surveyUI.Id = survey.id;
            surveyUI.Title = survey.title;
            surveyUI.Progress = 0;
            surveyUI.Languages = survey.languages;

            List<PageUI> pages = new List<PageUI>(survey.pages.Count);
            // -1 means no thanks page was found; if several pages qualify, the last one wins and
            // earlier ones stay in the list.
            int thanksPageIndex = -1;

            foreach (SurveyPage page in survey.pages) {
                PageUI newPage = PageUIFromSurveyPage(page);
                pages.Add(newPage);

                //страница "спасибо" распознается по наличию единственного вопроса типа SurveyDecorative
                if (page.questions.Count == 1 && string.Equals(page.questions[0]._type, "SurveyDecorative",
                                                                    StringComparison.Ordinal))
                {
                    // Example: pages A, B(decorative), C give ThanksPage B and the page list A, C,
                    // then a blank page.
                    thanksPageIndex = pages.Count - 1;
                }
            }
            if (thanksPageIndex >= 0) {
                surveyUI.ThanksPage = pages[thanksPageIndex];
                pages.RemoveAt(thanksPageIndex);
            }
            // Added after the removal so the empty page is always last.
            pages.Add(new PageUI());
            surveyUI.Pages = pages;

            return surveyUI;
        }

        private static PageUI PageUIFromSurveyPage(SurveyPage page)
        {
            PageUI pageUI = new PageUI();
            pageUI.Id = page.id;

            PageHeaderUI header = new PageHeaderUI();
            header.PageTitles = ParseTitle(page.title);
            header.HeaderAdditional = new Dictionary<string, string>();
            // The header number is taken from the first question's id, so a page with no questions
            // throws here.
            header.QuestionNumber = page.questions[0].id;
            pageUI.Header = header;
            List<QuestionUI> questions = new List<QuestionUI>();
            foreach (SurveyQuestion question in page.questions)
            {
                questions.Add(QuestionUIFromSurveyQuestion(question));
            }

            pageUI.PageQuestions = questions;
            return pageUI;
        }

        private static QuestionUI QuestionUIFromSurveyQuestion(SurveyQuestion question)
        {
            QuestionUI questionUI = new QuestionUI();
            questionUI.Id = question.id;
            questionUI.Header = new QuestionHeaderUI() { QuestionHeader = question.title };

            questionUI.Type = GizmoQuestionTypeToNomralType(question._subtype);

            ControlUI controlUI;
            switch (questionUI.Type)
            {
                // Checkbox and radio questions share RadioGroupUI and differ only by RadioType, 0
                // for checkbox and 1 for radio.
                case ControlType.CheckBox:
                    controlUI = ParseRadioGroup(question.options, 0);
                    break;
                case ControlType.RadioGroup:
                    controlUI = ParseRadioGroup(question.options, 1);
                    break;
                case ControlType.EditBox:
                    controlUI = new TextBoxUI() { Id = question.id, SingleLine = true, Title = question.title };
                    break;
                case ControlType.MultilineEditBox:
                    controlUI = new TextBoxUI() { Id = question.id, SingleLine = false, Title = question.title };
                    break;
                case ControlType.TextView:
                    controlUI = new TextViewUI() { Id = question.id, Text = question.title };
                    break;
                default:
                    controlUI = null;
                    break;
            }
            questionUI.Control = controlUI;
            return questionUI;
        }

        private static ControlUI ParseRadioGroup(List<Option> options, int radioType)
        {
            RadioGroupUI radioGroupUi = new RadioGroupUI();
            List<RadioButtonUI> radioButtons = new List<RadioButtonUI>();
            foreach (Option option in options)
            {
                // Every button starts unchecked and shows the option's value, not its title
                // dictionary.
                RadioButtonUI radioButtonUI = new RadioButtonUI() { Id = option.id, Text = option.value, Checked = false };
                radioButtons.Add(radioButtonUI);
            }
            radioGroupUi.RadioButtons = radioButtons;
            radioGroupUi.RadioType = radioType;
            return radioGroupUi;
        }


        /// <summary>
        /// Преобразование типов вопросов между GizmoSurveys API и нормальным представлением в приложении
        /// </summary>
        /// <param name="gizmoType">Тип вопроса в представлении GizmoSurveys</param>
        /// <returns>Тип вопроса в нормальном представлении</returns>
        private static ControlType GizmoQuestionTypeToNomralType(string gizmoType)
        {
            // "instructions" and any unrecognised subtype, including null, all map to TextView.
            switch (gizmoType)
            {
                case "checkbox":
                    return ControlType.CheckBox;
                case "radio":
                    return ControlType.RadioGroup;
                case "essay":
                    return ControlType.MultilineEditBox;
                case "textbox":
                    return ControlType.EditBox;
                case "instructions":
                    return ControlType.TextView;
                default:
                    return ControlType.TextView;
            }
        }

        /// <summary>
        /// Парсинг строкового представления заголовка вопроса или страницы
        /// </summary>
        /// <param name="title">Заголовок вопроса или страница в строковом представлении</param>
        /// <returns>Заголовок вопроса или страница на нескольких языках</returns>
        private static Dictionary<string, string> ParseTitle(Object title)
        {
            // The title object must be non-null. Only text containing a quoted word followed by a
            // colon is deserialized. For example, {"English":"Intro"} yields one English entry,
            // while a plain string such as Intro yields an empty dictionary. A title whose values
            // are not strings cannot be read into this dictionary type.
            string rawTitle = title.ToString();
            string titleRegex = @"""\w+"":";
            Dictionary<string, string> result = new Dictionary<string, string>();
            Regex regex = new Regex(titleRegex);
            if (regex.IsMatch(rawTitle))
            {
                result = JsonConvert.DeserializeObject<Dictionary<string, string>>(rawTitle);
                return result;
            }
            return new Dictionary<string, string>();
        }
    }
}
