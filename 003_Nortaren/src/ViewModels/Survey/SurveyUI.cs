/*
 * Holds the display model of a survey (pages, questions and their controls) and moves answers
 * between it and a SurveyState. GetState walks every page and question and records text answers by
 * question id, and choice answers by question id and button id. ApplyState walks the same
 * structure and reads them back. The two methods must agree on these keys and on the _No_ marker
 * for unchecked choices, so that a saved state restores the same selections.
 */
using System;
using System.Collections.Generic;

namespace Nortaren.ViewModels.Survey
{
    public class SurveyUI
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int Progress { get; set; }
        public string[] Languages { get; set; }
        public IList<PageUI> Pages { get; set; }
        public PageUI ThanksPage { get; set; }

        private static string trueValue = "Yes";

        /// <summary>
        /// Saved for every unchecked check box or radio button, so the state lists each button
        /// explicitly. ApplyState treats any other non-empty value as checked.
        /// </summary>
        public const string falseValue = "_No_";

        public void ApplyState(SurveyState state)
        {
            foreach (var pageUi in Pages)
            {
                if (pageUi.PageQuestions != null)
                {
                    foreach (var questionUi in pageUi.PageQuestions)
                    {
                        // Only text and choice questions carry answers; other types pass through
                        // untouched. Control must be of the class matching Type for the as-casts
                        // to work.
                        switch (questionUi.Type)
                        {
                            case ControlType.EditBox:
                            case ControlType.MultilineEditBox:
                                (questionUi.Control as TextBoxUI).TextAnswer = state.LoadParameter(questionUi.Id);
                                break;
                            case ControlType.CheckBox:
                            case ControlType.RadioGroup:
                                foreach (var radioButtonUI in (questionUi.Control as RadioGroupUI).RadioButtons)
                                {
                                    var parameter = state.LoadParameter(questionUi.Id, radioButtonUI.Id);
                                    // A button with no stored value counts as unchecked, so an
                                    // empty state clears everything. Example: a stored "Red" gives
                                    // checked; a missing value or "_No_" gives unchecked.
                                    if (string.IsNullOrEmpty(parameter))
                                    {
                                        parameter = SurveyUI.falseValue;
                                    }
                                    radioButtonUI.Checked = parameter != SurveyUI.falseValue;
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh state keyed by this survey's Id, so calling it has no effect on the UI
        /// model.
        /// </summary>
        public SurveyState GetState()
        {
            var state = new SurveyState(Id);
            foreach (var pageUi in Pages)
            {
                if (pageUi.PageQuestions != null)
                {
                    foreach (var questionUi in pageUi.PageQuestions)
                    {
                        switch (questionUi.Type)
                        {
                            case ControlType.EditBox:
                            case ControlType.MultilineEditBox:
                                state.SaveParameter(questionUi.Id, (questionUi.Control as TextBoxUI).TextAnswer);
                                break;
                            case ControlType.CheckBox:
                            case ControlType.RadioGroup:
                                foreach (var radioButtonUI in (questionUi.Control as RadioGroupUI).RadioButtons)
                                {
                                    // A checked button saves its label text rather than a fixed
                                    // marker, so each button's saved value is either its Text or
                                    // _No_.
                                    var value = radioButtonUI.Checked ? radioButtonUI.Text : SurveyUI.falseValue;
                                    state.SaveParameter(questionUi.Id, value, radioButtonUI.Id);
                                }
                                break;
                        }
                    }
                }
            }

            return state;
        }
    }

    public class PageUI
    {
        public int Id { get; set; }
        public PageHeaderUI Header { get; set; }
        public List<QuestionUI> PageQuestions { get; set; }
    }

    public class PageHeaderUI
    {
        public int QuestionNumber { get; set; }
        /// <summary>
        /// Read through LocalizationHelper when the thanks page header is shown.
        /// </summary>
        public Dictionary<string, string> PageTitles { get; set; }
        public Dictionary<string, string> HeaderAdditional { get; set; }
    }

    public class QuestionUI
    {
        public int Id { get; set; }
        public QuestionHeaderUI Header { get; set; }
        public ControlType Type { get; set; }
        public ControlUI Control { get; set; }
    }

    public class QuestionHeaderUI
    {
        public Dictionary<string, string> QuestionHeader { get; set; }
        public bool VisibleHeader { get; set; }
    }

    public class QuestionControlUI
    {
        public List<ControlUI> ControlUI { get; set; }
    }

    public class ControlUI
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Serves both radio groups and check boxes; each button's Id is the second key of its saved
    /// answer.
    /// </summary>
    public class RadioGroupUI : ControlUI
    {
        public List<RadioButtonUI> RadioButtons { get; set; }
        public int RadioType { get; set; }
    }

    public class RadioButtonUI : ControlUI
    {
        public string Text { get; set; }
        public bool Checked { get; set; }
    }

    public class TextBoxUI : ControlUI
    {
        public Dictionary<string, string> Title { get; set; }
        public bool SingleLine { get; set; }
        public int MaxLines { get; set; }
        public string TextAnswer { get; set; }
    }

    public class TextViewUI : ControlUI
    {
        public Dictionary<string, string> Text { get; set; }
    }
}
