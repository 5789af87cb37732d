/*
 * Presents one news record in a list: its photo, publication date, title and plain-text body; a
 * tap opens the news profile page. Each constructor sets the current thread's culture to the
 * selected language. The id-based constructor loads the record itself from the collection named
 * under the collectionName key, and TapAction needs that key too.
 */
using System;
using System.Collections.Generic;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.ViewModels.BasedViewModels;
using System.Globalization;
using System.Threading;
using System.Text.RegularExpressions;
using System.Web;
using Nortaren.Mobile.Core.BL.Managers;

namespace Nortaren.ViewModels.News
{
    public class NewsListItemViewModel : ListItemViewModel<BusinessEntityBase>
    {

        public NewsListItemViewModel()
            : base() 
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(SettingManager.SelectedLanguage);
        }

        public NewsListItemViewModel(BusinessEntityBase news, Dictionary<string, string> collectionNames)
            : base() 
        {
            this.collectionNames = collectionNames;
            Item = news;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(SettingManager.SelectedLanguage);
        }

        public NewsListItemViewModel(long id, Dictionary<string, string> collectionNames)
            : base()
        {
            this.collectionNames = collectionNames;
            // collectionNames must contain the collectionName key, or the lookup throws
            // KeyNotFoundException.
            Item = Mobile.Core.DAL.DataManager.GetItem(id, this.collectionNames["collectionName"]);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(SettingManager.SelectedLanguage);
        }

        public string NewsPhoto
        {
            get
            {
                if (Item != null)
                    return string.Format("{0}", Item.Fields["Photo"].Value);
                else
                    return null;
            }
        }

        public bool IsVisibilityPhoto
        {
            get
            {
                // Requires Item to be set; true only when the Photo field is not blank.
                if (!string.IsNullOrWhiteSpace(Item.Fields["Photo"].Value))
                    return true;
                else
                    return false;
            }
        }
        public string PublicationDate
        {
            get
            {
                DateTime date = Item.Fields["PublicationDate"].Value;
                // "ru-Ru" selects the day, the full month name and 24-hour time. Other languages
                // use the culture's month-day and short-time patterns, joined by a comma.
                var res = string.Format(new CultureInfo(SettingManager.SelectedLanguage), SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM, HH:mm}" : "{0:m}, {0:t}", date);
                // Nominative Russian month names are replaced by genitive forms, so "Март" becomes
                // "марта" and a date reads like "5 марта, 14:30".
                res = res.Replace("Январь", "января").Replace("Февраль", "февраля").Replace("Март", "марта").Replace("Апрель", "апреля").Replace("Май", "мая").Replace("Июнь", "июня").Replace("Июль", "июля").Replace("Август", "августа").Replace("Сентябрь", "сентября").Replace("Октябрь", "октября").Replace("Ноябрь", "ноября").Replace("Декабрь", "декабря");
                return res;
            }
        }

        public string NewsTitle
        {
            get
            {
                // A non-blank Author is shown as the heading, and in that case the Title moves
                // into NewsBody.
                if (!string.IsNullOrWhiteSpace(Item.Fields["Author"].Value))
                    return Item.Fields["Author"].Value;
                else
                    return Item.Fields["Title"].Value;
            }
        }
        public string NewsBody
        {
            get
            {
                // Otherwise the body is Text with tags removed by a non-greedy pattern and
                // entities decoded, so "<p>A &amp; B</p>" becomes "A & B". When neither applies,
                // the body is empty.
                if (!string.IsNullOrWhiteSpace(Item.Fields["Author"].Value) && !string.IsNullOrWhiteSpace(Item.Fields["Title"].Value))
                    return Item.Fields["Title"].Value;
                else if (!string.IsNullOrWhiteSpace(Item.Fields["Text"].Value))
                {
                    string text = Item.Fields["Text"].Value;
                    text = Regex.Replace(Item.Fields["Text"].Value, "<.*?>", String.Empty);
                    text = HttpUtility.HtmlDecode(text);
                    return text;
                }
                else
                    return "";
            }

        }
        protected override void TapAction()
        {
            // The record ID and the collection name are passed as navigation parameters to the
            // profile page.
            RequestNavigate<NewsProfilePageViewModel>(new { id = Item.ID, collectionName = collectionNames["collectionName"] });
        }
    }
}
