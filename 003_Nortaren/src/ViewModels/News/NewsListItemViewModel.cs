/*
 * Wraps one news entity for list rows and for the detail page. It derives display strings from the
 * entity's "Author", "Title", "Text", "Photo" and "PublicationDate" fields. Markup is stripped
 * from text for plain display. The publication date is formatted for the selected language. Each
 * constructor sets the current thread's culture from SettingManager.SelectedLanguage, which
 * affects later culture-sensitive formatting on that thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nortaren.ViewModels.BasedViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using System.Threading;
using System.Text.RegularExpressions;
using System.Web;

namespace Nortaren.ViewModels.News
{
	public class NewsListItemViewModel : ListItemViewModel<BusinessEntityBase>
	{
		public NewsListItemViewModel()
		{
		    Thread.CurrentThread.CurrentCulture = new CultureInfo(SettingManager.SelectedLanguage);
		}

		public NewsListItemViewModel(BusinessEntityBase news, string collectionName, bool allowAddNews, bool isPhotoFeed)
		{
			this.collectionName = collectionName;
			Item = news;
            this.allowAddNews = allowAddNews;
            IsPhotoFeed = isPhotoFeed;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(SettingManager.SelectedLanguage);
		}

		/// <summary>
		/// Loads the entity by id from the named collection instead of taking it ready-made; the
		/// detail page builds its view model this way.
		/// </summary>
		public NewsListItemViewModel(long id, string collectionName)
		{
			this.collectionName = collectionName;
			Item = DataManager.GetItem(id, this.collectionName);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(SettingManager.SelectedLanguage);
		}

        private string collectionName;

        private bool allowAddNews;

        public bool IsPhotoFeed { get; set; }

		public string NewsPhoto
		{
		    // Unlike the other getters, this one returns null when no item is set, and
		    // GetValueOrDefault covers a missing "Photo" field.
		    get { return Item != null ? Item.GetValueOrDefault<string>("Photo") : null; }
		}

	    public bool IsVisibilityPhoto
	    {
	        get
	        {
	            return !string.IsNullOrWhiteSpace((string) Item.Fields["Photo"].Value);
	        }
	    }

		public bool IsChat
		{
            get { return allowAddNews; }
		}

		public string PublicationDate
		{
            // The format is built in pieces: day and month always, the year only when it differs
            // from the current year, and the time only when it is not exactly midnight. Example:
            // an item from an earlier year at 14:30 under "ru-Ru" uses "{0:d MMMM} {0:yyyy},
            // {0:t}". An item from this year at 00:00 uses just "{0:d MMMM}".
            get
            {
            	var publicationDate = (DateTime) Item.Fields["PublicationDate"].Value;
            	var currentCulture = new CultureInfo(SettingManager.SelectedLanguage);
            	var dateFormat = new StringBuilder();
            	dateFormat.Append(SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM}" : "{0:m}");
            	if (publicationDate.Year != DateTime.Now.Year)
            		dateFormat.Append(" {0:yyyy}");
	            if (publicationDate.Hour != 0 || publicationDate.Minute!=0)
	                dateFormat.Append(", {0:t}");
	            // The chained Replace calls turn Russian nominative month names into their
	            // genitive forms, the form that reads correctly after a day number.
	            return string.Format(currentCulture, dateFormat.ToString(), publicationDate)
	            	.Replace("Январь","января").Replace("Февраль","февраля").Replace("Март","марта")
	            	.Replace("Апрель","апреля").Replace("Май","мая").Replace("Июнь","июня")
					.Replace("Июль", "июля").Replace("Август", "августа").Replace("Сентябрь", "сентября")
					.Replace("Октябрь", "октября").Replace("Ноябрь", "ноября").Replace("Декабрь", "декабря");
			}
		}

	    public string NewsTitle
		{
			// Author takes priority as the heading. Title is the fallback when Author is blank or
			// whitespace. The result is trimmed.
			get 
            {
                string result = string.Empty;
                if (!string.IsNullOrWhiteSpace((string)Item.Fields["Author"].Value))
                {
                    result = (string)Item.Fields["Author"].Value;
                }
                else
                {
                    result = (string)Item.Fields["Title"].Value;
                }

                return result.Trim();
			}
		}

		public string NewsBody
		{
			get
			{
                // When both Author and Title are present, the heading already shows the author, so
                // the title becomes the body. Otherwise the body is the tag-stripped, decoded
                // Text, or "" when Text is blank.
                if (!string.IsNullOrWhiteSpace((string)Item.Fields["Author"].Value) && !string.IsNullOrWhiteSpace((string)Item.Fields["Title"].Value))
                    return (string) Item.Fields["Title"].Value;
                else if (!string.IsNullOrWhiteSpace((string) Item.Fields["Text"].Value))
			    {
			        string result = (string)Item.Fields["Text"].Value;

                    result = System.Text.RegularExpressions.Regex.Replace((string)Item.Fields["Text"].Value, "<.*?>", string.Empty);
			        result = System.Web.HttpUtility.HtmlDecode(result);
			        return result;
			    }
			    return "";
			}
		}

        /// <summary>
        /// Returns empty when there is no item or no "Text" field. Otherwise the lazy "&lt;.*?&gt;"
        /// pattern removes each tag separately and HtmlDecode turns entities into characters, so
        /// "&lt;p&gt;A &amp;amp; B&lt;/p&gt;" becomes "A &amp; B".
        /// </summary>
        public string NewsText
		{
            get
            {
                if (Item == null || !Item.Fields.Contains("Text"))
                    return string.Empty;

                string result = (string)Item.Fields["Text"].Value;

                result = System.Text.RegularExpressions.Regex.Replace((string)Item.Fields["Text"].Value, "<.*?>", string.Empty);
                result = System.Web.HttpUtility.HtmlDecode(result);

                return result.Trim();
            }
		}

        public string TextWhenEdit
        {
            // Gives editable text only for feeds that allow adding news; everything else gets an
            // empty string.
            get
            {
                if (!allowAddNews)
                    return string.Empty;
                else
                    return NewsText;
            }
        }

		protected override void TapAction()
		{
            // The anonymous object's member names id and collectionName must match the parameters
            // of NewsProfilePageViewModel.Init, which receives them.
            ShowViewModel<NewsProfilePageViewModel>(new { id = Item.ID, collectionName = collectionName });
		}
	}
}
