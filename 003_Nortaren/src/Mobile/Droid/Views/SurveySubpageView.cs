/*
 * Builds one page of the survey pager as a support fragment. OnCreateView inflates the page
 * layout, fills in its title and counter, and puts into the scroll view either the page's question
 * controls or the final send panel. The question controls are built per QuestionUI according to
 * its type. They write answers straight back into the shared SurveyViewModel objects and call
 * SaveSurveyState after each change. Picking a single-choice option also asks the owning
 * SurveyView to move to the next page.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.Localization;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.ViewModels.Survey;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Nortaren.Mobile.Droid.Views
{
	public class SurveySubpageView : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Shared with SurveyView and every other page fragment, so answers edited here are seen by
        /// all of them.
        /// </summary>
        private SurveyViewModel surveyViewModel;
        /// <summary>
        /// Owning pager view, used only to advance after a single-choice answer; the radio click
        /// handler checks it for null before using it.
        /// </summary>
        private SurveyView surveyView;
        private ScrollView scrollView;
        /// <summary>
        /// True for the adapter's final position; that page shows the send notes and button instead
        /// of questions.
        /// </summary>
        private bool isLastPage;
        /// <summary>
        /// Zero-based index into SurveyUI.Pages; for index 0 of 4 pages the counter is formatted
        /// with the values 1 and 4.
        /// </summary>
        public int PageIndex { get; set; }

        public SurveySubpageView(SurveyViewModel viewModel, int pageIndex, SurveyView surveyView, bool isLastPage)
        {
            this.surveyViewModel = viewModel;
            this.surveyView = surveyView;
            this.PageIndex = pageIndex;
            this.isLastPage = isLastPage;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Dp returns 0 until Init has stored display metrics, so this must run before any
            // padding or margin below is computed.
            UIHelpers.Init(Resources.DisplayMetrics);
            View view = inflater.Inflate(Resource.Layout.SurveyPage, null);

            TextView numLbl = view.FindViewById<TextView>(Resource.Id.surveyNumLbl);
            TextView textLbl = view.FindViewById<TextView>(Resource.Id.surveyTextLbl);

            if (!isLastPage)
            {
                // The page title is picked from the page's localized titles by the current UI
                // language name.
                textLbl.Text = Nortaren.ViewModels.Survey.LocalizationHelper.GetLocalizedString(surveyViewModel.SurveyUI.Pages[PageIndex].Header.PageTitles, ViewLocalizationStrings.Instance.LanguageName);
                numLbl.Text = string.Format(ViewLocalizationStrings.Instance.SurveyQuestionTitle, (PageIndex + 1), surveyViewModel.SurveyUI.Pages.Count);
            }
            else
            {
                // The final page reuses the title label for the sending text and hides the page
                // counter.
                textLbl.Text = ViewLocalizationStrings.Instance.SurveySending;
                numLbl.Visibility = ViewStates.Gone;
            }

            scrollView = view.FindViewById<ScrollView>(Resource.Id.scrollview);
            // The cast to View gives both branches of the conditional one type.
            scrollView.AddView(!isLastPage ? ScrollViewContent() : (View)LastPageContent());

            // Runs after the content has been added, so the recursive walk also reaches every
            // question control; IsReadonly is passed as the readOnly flag.
            UIHelpers.SetUserInteractionEnabled(view, surveyViewModel.IsReadonly);
            return view;
        }

        /// <summary>
        /// Builds the send panel: the send notes text above a full-width, 45-unit-high button
        /// layout that is tinted with the conference accent color and runs SendSurveyCommand when
        /// clicked.
        /// </summary>
        private LinearLayout LastPageContent()
        {
            var linLayout = new LinearLayout(Activity);
            linLayout.Orientation = Android.Widget.Orientation.Vertical;
            linLayout.SetPadding(UIHelpers.Dp(10), UIHelpers.Dp(10), UIHelpers.Dp(10), UIHelpers.Dp(10));
            linLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);

            var textView = (TextView) Activity.LayoutInflater.Inflate(Resource.Layout.EventParamView, null);
            textView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            textView.Text = ViewLocalizationStrings.Instance.SurveySendNotes;
            // Bottom padding separates the notes from the button below.
            textView.SetPadding(0, 0, 0, UIHelpers.Dp(10));


            var buttonRelativeLayout = new ButtonRelativeLayout(Activity);
            ViewGroup.MarginLayoutParams layoutParams = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, (int)ScreenHelper.ConvertDPIToPixels(45));
            // Only the side margins are set, 10 dp each, so the button sits directly under the
            // notes text.
            layoutParams.SetMargins(UIHelpers.Dp(10), 0, UIHelpers.Dp(10), 0);
            buttonRelativeLayout.Color = surveyViewModel.ConferenceAccentColor;
            buttonRelativeLayout.Click += (s, e) =>
                {
                    surveyViewModel.SendSurveyCommand.Execute(null);
                };

            var sendTextView = new TextView(Activity);
            sendTextView.SetTextColor(Color.White);
            sendTextView.SetTextSize(ComplexUnitType.Sp, 19);
            sendTextView.Text = ViewLocalizationStrings.Instance.SurveySend;
            RelativeLayout.LayoutParams textViewLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // Both rules together center the label in the middle of the button layout.
            textViewLayoutParams.AddRule(LayoutRules.CenterVertical);
            textViewLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            buttonRelativeLayout.AddView(sendTextView, textViewLayoutParams);

            linLayout.AddView(textView);
            linLayout.AddView(buttonRelativeLayout, layoutParams);
            return linLayout;
        }

        /// <summary>
        /// Stacks one header-plus-control block per question of the current page, in PageQuestions
        /// order, with 15 dp side padding.
        /// </summary>
        private LinearLayout ScrollViewContent()
        {
            LinearLayout linLayout = new LinearLayout(Activity);
            linLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                LinearLayout.LayoutParams.MatchParent);
            linLayout.Orientation = Android.Widget.Orientation.Vertical;
            linLayout.SetPadding(UIHelpers.Dp(15), 0, UIHelpers.Dp(15), 0);
            PageUI page = surveyViewModel.SurveyUI.Pages.ElementAt(PageIndex);
            foreach (QuestionUI question in page.PageQuestions)
            {
                linLayout.AddView(CreateControlWithQuestion(question));
            }

            return linLayout;
        }

        /// <summary>
        /// Wraps a question's optional header text and its control in a vertical block with 5 dp
        /// above and below.
        /// </summary>
        private View CreateControlWithQuestion(QuestionUI question)
        {
            LinearLayout linLayout = new LinearLayout(Activity);
            linLayout.Orientation = Android.Widget.Orientation.Vertical;
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            layoutParams.SetMargins(0, UIHelpers.Dp(5), 0, UIHelpers.Dp(5));
            linLayout.LayoutParameters = layoutParams;

            var questionHeader = Nortaren.ViewModels.Survey.LocalizationHelper.GetLocalizedString(question.Header.QuestionHeader, ViewLocalizationStrings.Instance.LanguageName);
            var pageHeader = Nortaren.ViewModels.Survey.LocalizationHelper.GetLocalizedString(surveyViewModel.SurveyUI.Pages[PageIndex].Header.PageTitles, ViewLocalizationStrings.Instance.LanguageName);
            // The question header is left out when it equals the page title already shown in the
            // title label, so the same text does not appear twice.
            if (questionHeader != pageHeader)
            {
                var questionHeaderText = (TextView)Activity.LayoutInflater.Inflate(Resource.Layout.EventParamView, null);
                questionHeaderText.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                questionHeaderText.SetPadding(0, 0, 0, UIHelpers.Dp(10));
                questionHeaderText.Text = questionHeader;
                linLayout.AddView(questionHeaderText);
            }

            linLayout.AddView(CreateControl(question));
            return linLayout;
        }

        /// <summary>
        /// Maps the question type to a control. RadioGroup and CheckBox share one builder, which
        /// then decides by RadioType, and the two edit box types share another, which decides by
        /// SingleLine. Any other type keeps the blank View created first.
        /// </summary>
        private View CreateControl(QuestionUI question)
        {
            var view = new View(Activity);

            switch (question.Type)
            {
                case ControlType.RadioGroup:
                case ControlType.CheckBox:
                    view = CreateRadioGroup(question.Control as RadioGroupUI);
                    break;
                case ControlType.EditBox:
                case ControlType.MultilineEditBox:
                    view = CreateEditBox(question.Control as TextBoxUI);
                    break;
                case ControlType.TextView:
                    view = CreateTextView(question.Control as TextViewUI);
                    break;
            }
            // Only the returned outer view gets this Enabled value; the check boxes, radio buttons
            // or edit text inside it keep their own.
            view.Enabled = !surveyViewModel.IsReadonly;
            return view;
        }

        private View CreateRadioGroup(RadioGroupUI radioGroupUI)
        {
            // RadioType holds a ControlType as an int. The CheckBox value builds independent check
            // boxes, and any other value builds a single-choice RadioGroup.
            if (radioGroupUI.RadioType == (int)ControlType.CheckBox)
            {
                LinearLayout linLayout = new LinearLayout(Activity);
                linLayout.Orientation = Android.Widget.Orientation.Vertical;
                linLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent);
                var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.WrapContent);

                foreach (RadioButtonUI radio in radioGroupUI.RadioButtons)
                {
                    var btn = (CheckBox)Activity.LayoutInflater.Inflate(Resource.Layout.CheckBoxView, null);
                    // Each box gets its own StateListDrawable, tinted by multiplying with the
                    // static accent color.
                    StateListDrawable states = new StateListDrawable();
                    Drawable img = Resources.GetDrawable(Resource.Drawable.checkBoxIcon);
                    Drawable img2 = Resources.GetDrawable(Resource.Drawable.radioButtonLightBg);
                    states.SetColorFilter(Color.ParseColor(Nortaren.ViewModels.BaseViewModel.StaticAccentColor), PorterDuff.Mode.Multiply);
                    // A StateListDrawable uses the first entry whose states all match, so the
                    // checked-and-focused and unchecked-and-focused entries must come before the
                    // plain checked and unchecked ones.
                    states.AddState(new int[] { global::Android.Resource.Attribute.StateChecked, global::Android.Resource.Attribute.StateFocused }, img);
                    states.AddState(new int[] { -global::Android.Resource.Attribute.StateChecked, global::Android.Resource.Attribute.StateFocused }, img2);
                    states.AddState(new int[] { -global::Android.Resource.Attribute.StateChecked }, img2);
                    states.AddState(new int[] { global::Android.Resource.Attribute.StateChecked }, img);
                    btn.SetButtonDrawable(states);
                    // The Tag carries the RadioButtonUI Id so the click handler can find its model
                    // entry.
                    btn.Tag = radio.Id;
                    btn.Text = radio.Text;
                    btn.Checked = radio.Checked;
                    btn.Click += (sender, e) =>
                    {
                        // Finds the model entry by the Tag id and flips it to follow the widget's
                        // own toggle; this keeps them in step as long as they start equal when
                        // Checked is set above. If two entries share an Id, Find returns the first
                        // one.
                        RadioButtonUI radioButton = radioGroupUI.RadioButtons.Find((cb) => cb.Id == (int)((CheckBox)sender).Tag);
                        radioButton.Checked = !radioButton.Checked;
                        surveyViewModel.SaveSurveyState();
                    };
                    linLayout.AddView(btn, layoutParams);
                    // A 1 dp grey divider follows every box, including the last one.
                    var line = new View(Activity);
                    line.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, UIHelpers.Dp(1));
                    line.SetBackgroundColor(Color.Rgb(178, 178, 178));
                    linLayout.AddView(line);
                }

                return linLayout;
            }
            else
            {
                RadioGroup radioGroup = new RadioGroup(Activity);
                radioGroup.Orientation = Android.Widget.Orientation.Vertical;
                radioGroup.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent);
                // Each option is a fixed 50 dp high row with 5 dp above and below.
                var layoutParams = new RadioGroup.LayoutParams(RadioGroup.LayoutParams.MatchParent, UIHelpers.Dp(50));
                layoutParams.SetMargins(0, UIHelpers.Dp(5), 0, UIHelpers.Dp(5));

                foreach (RadioButtonUI radio in radioGroupUI.RadioButtons)
                {
                    var radioButton = (RadioButton)Activity.LayoutInflater.Inflate(Resource.Layout.RadioButtonView, null);
                    StateListDrawable states = new StateListDrawable();
                    // The background is the accent color while unchecked and a fixed color once
                    // checked.
                    states.AddState(new int[] { -global::Android.Resource.Attribute.StateChecked }, new ColorDrawable(Color.ParseColor(Nortaren.ViewModels.BaseViewModel.StaticAccentColor)));
                    states.AddState(new int[] { global::Android.Resource.Attribute.StateChecked }, new ColorDrawable(Color.ParseColor("#F7AA2E")));
                    radioButton.Background = states;
                    // The Id is the child count before this button is added, so the options get 0,
                    // 1, 2 and so on in order, giving each button in the group a distinct id.
                    radioButton.Id = radioGroup.ChildCount;
                    radioButton.Tag = radio.Id;
                    radioButton.Text = radio.Text;
                    radioButton.Checked = radio.Checked;
                    radioButton.Click += (sender, e) =>
                    {
                        // Marks only the entry whose Id matches the clicked button's Tag as
                        // checked and clears all the others, keeping one choice in the model;
                        // SaveSurveyState runs for each entry inside the loop.
                        foreach (RadioButtonUI item in radioGroupUI.RadioButtons)
                        {
                            if (item.Id != (int)((RadioButton)sender).Tag)
                            {
                                item.Checked = false;
                            }
                            else
                            {
                                item.Checked = true;
                            }
                            surveyViewModel.SaveSurveyState();
                        }
                        // A single-choice answer moves the pager on at once; MoveNextPage does not
                        // move past the last page.
                        if (surveyView != null)
                        {
                            surveyView.MoveNextPage();
                        }
                    };
                    radioGroup.AddView(radioButton, layoutParams);
                }
                return radioGroup;
            }
        }

        /// <summary>
        /// Wraps an EditText in a LinearLayout; SingleLine chooses between a boxed one-line field
        /// with padding and a transparent multi-line area at least 12 lines tall.
        /// </summary>
        private View CreateEditBox(TextBoxUI textBoxUI)
        {
            LinearLayout linLayout = new LinearLayout(Activity);
            EditText edittext = new EditText(Activity);
            edittext.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);
            edittext.SetBackgroundColor(Android.Graphics.Color.Transparent);
            edittext.SetTextColor(Android.Graphics.Color.Black);
            // The saved answer is filled in before the TextChanged handler is attached, so showing
            // it does not write back or call SaveSurveyState.
            edittext.Text = textBoxUI.TextAnswer;
            edittext.Gravity = GravityFlags.Top | GravityFlags.Left;
            edittext.TextChanged += (sender, e) =>
            {
                // Every text change replaces TextAnswer and saves the survey state.
                textBoxUI.TextAnswer = e.Text.ToString();
                surveyViewModel.SaveSurveyState();
            };

            if (textBoxUI.SingleLine)
            {
                edittext.InputType = InputTypes.ClassText;
                edittext.Hint = ViewLocalizationStrings.Instance.SurveyEnterYourTextHere;
                edittext.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.buttonLight));
                edittext.SetPadding(UIHelpers.Dp(10), UIHelpers.Dp(10), UIHelpers.Dp(10), UIHelpers.Dp(10));
            }
            else
            {
                edittext.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;
                edittext.Hint = ViewLocalizationStrings.Instance.SurveyWriteHere;
                edittext.SetMinLines(12);
                edittext.SetSingleLine(false);
            }

            linLayout.AddView(edittext);
            return linLayout;
        }

        private View CreateTextView(TextViewUI textViewUI)
        {
            return new View(Activity);
        }
    }
}
