/*
 * Keeps one survey's answers keyed by question id, then option id, with option 0 for single-value
 * answers. The answers round-trip through JSON for storage and become a query-string URL that
 * submits them to the survey service. SurveyStateHelper wraps the default shared preferences with
 * string, bool and int getters and setters, committing each write at once, which gives callers a
 * place to keep the serialized state.
 */
using Android.Content;
using Android.Preferences;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text;

namespace Nortaren.ViewModels.Survey
{
    /// <summary>
    /// Класс хранит ответы для данного опроса
    /// </summary>
    public class SurveyState
    {

        /// <summary>
        /// Format string whose {0} receives SurveyId; each answer is appended as a further query
        /// parameter.
        /// </summary>
        private static string PostResponseUrl = (Environment.GetEnvironmentVariable("NORTAREN_SURVEY_URL") ?? "https://restapi.surveygizmo.com") + "/v4/survey/{0}/surveyresponse?_method=PUT&user:pass=surveys@example.com:YOUR_PASSWORD";
        
        /// <summary>
        /// Example: {7: {0: "yes"}, 9: {3: "A", 4: "_No_"}} holds one plain answer for question 7
        /// and two option answers for question 9.
        /// </summary>
        private Dictionary<int, Dictionary<int, string>> state;
             
        /// <summary>
        /// Конструктор состояния, <param name="surveyId">ID опроса, для которого будем хранить состояние</param>
        /// </summary>
        public SurveyState(int surveyId)
        {
            state = new Dictionary<int, Dictionary<int, string>>();
            SurveyId = surveyId;
        }

        /// <summary>
        /// ID опроса, для которого сохраняем состояние
        /// </summary>
        public int SurveyId { get; private set; }      

        /// <summary>
        /// Сохраняет значения для вопроса
        /// </summary>
        /// <param name="questionId"> ID вопроса </param>
        /// <param name="value"> Ответ </param>
        /// <param name="optionId"> ID опции. Нужно для нескольких ответов на 1 вопрос. </param>
        public void SaveParameter(int questionId, string value, int optionId = 0) {
            // Overwrites an existing answer for the same question and option, otherwise creates
            // the inner map as needed.
            if (state.ContainsKey(questionId))
            {
                if (state[questionId].ContainsKey(optionId))
                {
                    state[questionId][optionId] = value;
                }
                else {
                    state[questionId].Add(optionId, value);
                }
            }
            else {
                state.Add(questionId, new Dictionary<int, string>());
                state[questionId].Add(optionId, value);
            }
        }
        
        /// <summary>
        /// Возвращает сохраненный ответ на вопрос
        /// </summary>
        /// <param name="questionId"> ID вопроса </param>
        /// <param name="optionId"> ID опции. Нужно для нескольких ответов на 1 вопрос. </param>
        public string LoadParameter(int questionId, int optionId = 0) {
            // A missing question or option yields an empty string rather than null.
            string result = "";
            if (state.ContainsKey(questionId))
            {
                if (state[questionId].ContainsKey(optionId))
                {
                    result = state[questionId][optionId];
                }                
            }
            return result;
        }

        /// <summary>
        /// Returns the live dictionary, so changes by the caller alter this state directly.
        /// </summary>
        public Dictionary<int, Dictionary<int, string>> State() {
            return state;
        }

        public string CreateSurveyResponseUrl() {
            StringBuilder url = new StringBuilder();
            url.AppendFormat(PostResponseUrl, SurveyId);
            foreach (KeyValuePair<int, Dictionary<int, string>> questionAnswer in state)
            {
                // A question whose only entry is option 0 is sent as data[question]; otherwise each
                // option is sent as data[question][option].
                if (questionAnswer.Value.Count == 1 && questionAnswer.Value.ContainsKey(0))
                {
                    url.AppendFormat("&data[{0}]={1}", questionAnswer.Key, Uri.EscapeDataString(questionAnswer.Value[0]));
                }
                else {
                    foreach (KeyValuePair<int, string> answer in questionAnswer.Value)
                    {
                        // Options holding "_No_" are left out, so {3: "A", 4: "_No_"} for question
                        // 9 sends only &data[9][3]=A.
                        if (answer.Value != "_No_")
                        {
                            url.AppendFormat("&data[{0}][{1}]={2}", questionAnswer.Key, answer.Key, Uri.EscapeDataString(answer.Value));
                        }
                    }
                }
            }
            return url.ToString();
        }

        public string Serialize() {
            return JsonConvert.SerializeObject(state);
        }

        /// <summary>
        /// Null or empty input keeps the current answers; otherwise the whole map is replaced.
        /// </summary>
        public void Deserialize(string serializedValue) {
            if (!String.IsNullOrEmpty(serializedValue))
                state = JsonConvert.DeserializeObject<Dictionary<int, Dictionary<int, string>>>(serializedValue);
        }        
    }

    public static class SurveyStateHelper {

        public static string GetString(string key) {
            // Missing keys read as the defaults: empty string, false or 0.
            return PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetString(key, "");
        }

        public static void SetString(string key, string value) {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutString(key, value);
            // Commit writes synchronously before returning.
            editor.Commit();
        }

        public static bool GetBool(string key) {
            return PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetBoolean(key, false);
        }

        public static void SetBool(string key, bool value) {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        public static int GetInt(string key)
        {
            return PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetInt(key, 0);
        }

        public static void SetInt(string key, int value)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutInt(key, value);
            editor.Commit();
        }
    }
}
