/*
 * Maps the survey submission reply; the result_ok flag reports acceptance.
 */
using Newtonsoft.Json;

namespace Nortaren.ViewModels.Survey
{
    public class SurveyResponse
    {
        [JsonProperty("result_ok")]
        public bool Result { get; set; }
    }
}
