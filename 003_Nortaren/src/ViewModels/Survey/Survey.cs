/*
 * JSON shapes of a survey definition: a survey holds pages, a page holds questions and a question
 * holds options. Json.NET maps the lowercase and underscore property names directly to the
 * incoming keys, so renaming a property breaks binding. Page title is left as an object because it
 * may be plain text or a language map, and Converter later parses its text. The other multilingual
 * fields carry a converter attribute so they arrive as string dictionaries. Converter relies on
 * pages and questions being present, and on each page having at least one question.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Nortaren.ViewModels.Survey
{

    /// <summary>
    /// Опрос
    /// </summary>
    [JsonObject]
    public class Survey
    {
        /// <summary>
        /// Id опроса
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Team
        /// </summary>
        public string team { get; set; }
        /// <summary>
        /// Тип
        /// </summary>
        public string _type { get; set; }
        /// <summary>
        /// Подтип
        /// </summary>
        public string _subtype { get; set; }
        /// <summary>
        /// Статус
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// Время создания
        /// </summary>
        public string created_on { get; set; }
        /// <summary>
        /// Last modification time, kept as the raw string the service sends.
        /// </summary>
        public string modified_on { get; set; }
        /// <summary>
        /// Запрет на переход к предыдущим страницам
        /// </summary>
        public string forward_only { get; set; }
        /// <summary>
        /// Языки
        /// </summary>
        public string[] languages { get; set; }
        /// <summary>
        /// Заголовок опроса
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// Внутренний заголовок опроса
        /// </summary>
        public string internal_title { get; set; }
        /// <summary>
        /// Тема
        /// </summary>
        public string theme { get; set; }
        /// <summary>
        /// Блокировка
        /// </summary>
        public string blockby { get; set; }
        /// <summary>
        /// Страницы опроса
        /// </summary>
        public List<SurveyPage> pages { get; set; }
    }

    /// <summary>
    /// Страница опроса
    /// </summary>
	[JsonObject]
	public class SurveyPage
	{
        /// <summary>
        /// Id страницы
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Тип страницы
        /// </summary>
        public string _type { get; set; }
        /// <summary>
        /// Заголовок страницы (если на нескольких языках ассоциативный массив)
        /// </summary>
        public Object title { get; set; }
        /// <summary>
        /// Описание страницы (если на нескольких языках ассоциативный массив)
        /// </summary>
        [JsonConverter(typeof(DictionaryConverter))]
        public Dictionary<string, string> description { get; set; }
        /// <summary>
        /// Список вопросов на странице
        /// </summary>
        public List<SurveyQuestion> questions { get; set; }
    }

    /// <summary>
    /// Holds a single English string; the survey classes above and below use dictionaries for their
    /// multilingual fields.
    /// </summary>
    public class Title
    {
        public string English { get; set; }
    }

    /// <summary>
    /// Класс вопросов
    /// </summary>
    [JsonObject]
    public class SurveyQuestion
    {
        /// <summary>
        /// Id вопроса
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Тип вопроса
        /// </summary>
        public string _type { get; set; }
        /// <summary>
        /// Подтип вопроса
        /// </summary>
        public string _subtype { get; set; }
        /// <summary>
        /// Заголовок вопроса (если на нескольких языках ассоциативный массив)
        /// </summary>
        [JsonConverter(typeof(DictionaryConverter))]
        public Dictionary<string, string> title { get; set; }
        /// <summary>
        /// Короткое имя вопроса (исп для показа/скрытия вопроса при определ. усл.)
        /// </summary>
        public string shortname { get; set; }
        /// <summary>
        /// Kept as the raw string from the service rather than parsed to a boolean.
        /// </summary>
        public string has_showhide_deps { get; set; }
        /// <summary>
        /// Комментарий к вопросу (если на нескольких языках ассоциативный массив)
        /// </summary>
        public string comment { get; set; }
        /// <summary>
        /// Опции
        /// </summary>
        public List<Option> options { get; set; }
        /// <summary>
        /// Raw string from the service; nothing in these classes interprets it.
        /// </summary>
        public string sub_question_skus { get; set; }
    }

    /// <summary>
    /// Класс опции
    /// </summary>
    [JsonObject]
    public class Option
    {
        /// <summary>
        /// Id опции
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Тип опции
        /// </summary>
        public string _type { get; set; }
        /// <summary>
        /// Заголовок опции (если на нескольких языках ассоциативный массив)
        /// </summary>
        [JsonConverter(typeof(DictionaryConverter))]
        public Dictionary<string, string> title { get; set; }
        /// <summary>
        /// Значение опции
        /// </summary>
        public string value { get; set; }
    }
}
