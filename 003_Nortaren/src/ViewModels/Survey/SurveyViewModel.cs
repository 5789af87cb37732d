/*
 * Drives the survey screen. It loads the survey definition as JSON from a stored metadata
 * parameter, converts it to a SurveyUI, restores the saved page index, read-only flag and answers,
 * and submits the answers over HTTP. Every persisted value goes through SurveyStateHelper under
 * keys prefixed by the metadata key given to Init, so separate surveys keep separate progress.
 * Init must run first, since every load and save depends on that key.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Droid.Localization;
using Newtonsoft.Json;

namespace Nortaren.ViewModels.Survey
{
    public class SurveyViewModel : BasePageViewModel
    {
        private const string IsReadonlySettingsName = "SurveyIsReadonly";
        private const string PageIndexSettingsName = "SurveyPageIndex";
        private const string StateSettingsName = "SurveyState";
        private string metadataKey;
        /// <summary>
        /// The last JSON that was turned into a SurveyUI. Comparing against it lets UpdateData skip
        /// rebuilding, and so keep in-memory answers, when the data is unchanged.
        /// </summary>
        private string currentSurveyJson;
        
        private int pageIndex;
        private bool isReadonly;
        private bool isSendButtonEnabled;

        public SurveyViewModel()
        {
            SendSurveyCommand = new MvxCommand(SendSurvey, () => IsNotBusy);
        }

        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                // Only a real change is persisted, so each page flip is saved at once and later
                // restored by LoadPageIndex.
                if (SetProperty(ref pageIndex, value))
                {
                    SavePageIndex();
                }
            }
        }

        public SurveyUI SurveyUI { get; private set; }

        public bool IsSendButtonEnabled
        {
            get { return isSendButtonEnabled; }
            set { SetProperty(ref isSendButtonEnabled, value); }
        }

        public bool IsReadonly
        {
            get { return isReadonly; }
            set { SetProperty(ref isReadonly, value); }
        }

        public ICommand SendSurveyCommand { get; private set; }

        public string ThanksHeader
        {
            get
            {
                return LocalizationHelper.GetLocalizedString(this.SurveyUI.ThanksPage.Header.PageTitles, ViewLocalizationStrings.Instance.LanguageName);
            }
        }

        public string ThanksText
        {
            get
            {
                // Null when there is no thanks page or it has no questions; otherwise the first
                // question's header is the thanks text.
                if (this.SurveyUI == null || this.SurveyUI.ThanksPage == null || this.SurveyUI.ThanksPage.PageQuestions == null || !this.SurveyUI.ThanksPage.PageQuestions.Any()) return null;

                var question = this.SurveyUI.ThanksPage.PageQuestions.FirstOrDefault();
                return LocalizationHelper.GetLocalizedString(question.Header.QuestionHeader, ViewLocalizationStrings.Instance.LanguageName);
            }
        }

        public void Init(string metadataKey)
        {
            this.metadataKey = metadataKey;
            UpdateData();
        }

        public override void UpdateData()
        {
            base.UpdateData();
            string surveyJson = LoadSurveyData();
            // A missing or empty parameter clears both the survey and the cached JSON, so the next
            // non-empty load rebuilds.
            if (string.IsNullOrEmpty(surveyJson))
            {
                currentSurveyJson = null;
                this.SurveyUI = null;
                return;
            }

            if (surveyJson != currentSurveyJson)
            {
                currentSurveyJson = surveyJson;
                try
                {
                    var survey = JsonConvert.DeserializeObject<Survey>(currentSurveyJson);
                    var surveyUi = Converter.SurveyUIFromSurvey(survey);
                    // The page index is restored before SurveyUI is assigned, because clamping
                    // needs the new page count. Answers are applied afterwards, because
                    // LoadSurveyState reads the assigned UI's Id.
                    LoadPageIndex(surveyUi);
                    this.SurveyUI = surveyUi;
                    this.SurveyUI.ApplyState(LoadSurveyState());
                    // pageIndex was written through the field, bypassing the setter, so the change
                    // is announced here and not saved back.
                    RaisePropertyChanged(() => PageIndex);
                }
                catch (JsonException e)
                {
                    // currentSurveyJson already holds the unparsable text, so the same data is not
                    // parsed again until it changes.
                    Console.WriteLine("Survey parse error {0}", e);
                    ReportError("Survey data error");
                }
            }
        }

        /// <summary>
        /// Persists answers under the survey-specific key, which LoadSurveyState reads on the next
        /// rebuild.
        /// </summary>
        public void SaveSurveyState()
        {
            var state = this.SurveyUI.GetState();
            var json = state.Serialize();
            SurveyStateHelper.SetString(metadataKey + StateSettingsName, json);
        }

        public void SendSurvey()
        {
            // The button stays disabled until the outcome is known; every path re-enables it,
            // including a declined prompt.
            IsSendButtonEnabled = false;

            if (this.IsReadonly)
            {
                ShowMessage(LocalizationStrings.SurveyAlreadySubmittedMessage);
                IsSendButtonEnabled = true;
                return;
            }

            ShowPrompt(LocalizationStrings.SurveySubmitConfirmationMessage, dialogResult =>
            {
                // The request runs on a pool thread and blocks there with Wait, so property
                // changes and messages are raised from that thread.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    if (dialogResult)
                    {
                        AddInternetActivity();
                        try
                        {
                            var state = this.SurveyUI.GetState();
                            string result;
                            using (var client = new HttpClient())
                            {
                                var url = state.CreateSurveyResponseUrl();
                                var task = client.GetStringAsync(url);
                                task.Wait();
                                result = task.Result;
                            }
                            var responce = JsonConvert.DeserializeObject<SurveyResponse>(result);

                            // A successful submission locks the survey persistently, so reopening
                            // it keeps it read-only. An exception or a false result_ok reports the
                            // same error.
                            if (responce.Result)
                            {
                                this.IsReadonly = true;
                                SurveyStateHelper.SetBool(metadataKey + IsReadonlySettingsName, true);
                                ShowMessage(LocalizationStrings.SurveySuccessMessage);
                            }
                            else
                            {
                                ReportError(LocalizationStrings.SurveyErrorMessage);
                            }
                        }
                        catch (Exception)
                        {
                            ReportError(LocalizationStrings.SurveyErrorMessage);
                        }
                        finally
                        {
                            RemoveInternetActivity();
                        }
                    }
                    IsSendButtonEnabled = true;
                });
            });
        }

        private string LoadSurveyData()
        {
            // The Value field of the first item found for this key is the survey JSON; a missing
            // item, a missing field or a non-string value gives null.
            var parameter = DataManager.GetItemsWhere("Parameter", metadataKey, "Metadata").FirstOrDefault();

            if (parameter != null && parameter.Fields.Contains("Value"))
            {
                return parameter.Fields["Value"].Value as string;
            }

            return null;
        }

        private SurveyState LoadSurveyState()
        {
            // Starts from an empty state for the current survey Id, so when nothing is saved,
            // ApplyState clears every control.
            var state = new SurveyState(this.SurveyUI.Id);
            var json = SurveyStateHelper.GetString(metadataKey + StateSettingsName);
            if (!string.IsNullOrEmpty(json))
            {
                state.Deserialize(json);
            }
            return state;
        }

        private void LoadPageIndex(SurveyUI surveyUi)
        {
            IsReadonly = SurveyStateHelper.GetBool(metadataKey + IsReadonlySettingsName);
            pageIndex = SurveyStateHelper.GetInt(metadataKey + PageIndexSettingsName);
            // Clamps a stored index that is past the last page. Example: a saved 5 with 3 pages
            // becomes 2. An empty page list gives -1.
            if (pageIndex >= surveyUi.Pages.Count)
            {
                pageIndex = surveyUi.Pages.Count - 1;
            }
        }

        private void SavePageIndex()
        {
            SurveyStateHelper.SetInt(metadataKey + PageIndexSettingsName, PageIndex);
        }
    }
}
