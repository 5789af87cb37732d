/*
 * Renders one news item as a self-contained HTML page for a web view. UpdateData loads the item by
 * id and collection name, or closes the page when the item is missing. It then builds NewsInfo and
 * calls FillNewsHtmlText, which writes the date, title, author, photo, text and link into
 * NewsHtmlText. NewsUrl, UrlLinkVisibility and IsVisibilityPhoto all read NewsInfo, so they need
 * UpdateData to have succeeded first.
 */
namespace Nortaren.ViewModels.News
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Nortaren.Mobile.Core.BL.Managers;
    using Nortaren.Mobile.Core.SAL;
    using System.Security;
    using System.Threading;
    using Nortaren.ViewModels;
    using System.Collections.Generic;

    public class NewsProfilePageViewModel : DisplayHtmlPageViewModel
    {
        private readonly Int64 newsId;
        private Dictionary<string, string> CollectionNames;

        public NewsProfilePageViewModel(Int64 id, string collectionName)
        {
            this.newsId = id;
            CollectionNames = new Dictionary<string, string>();
            CollectionNames.Add("collectionName", collectionName);
            // Sets the culture of the current thread to the selected language, in addition to the
            // explicit culture that FillNewsHtmlText passes when it formats the date.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(SettingManager.SelectedLanguage);
        }
        
        public NewsListItemViewModel NewsInfo { get; set; }

        public Uri NewsUrl
        {
            get
            {
                // Returns null when the Url field or its value is absent. A non-null value must be
                // a valid absolute URI, or the Uri constructor throws.
                if (NewsInfo.Item.Fields["Url"] != null && 
                    NewsInfo.Item.Fields["Url"].Value != null)
                {
                    return new Uri((string)NewsInfo.Item.Fields["Url"].Value);
                }

                return null;
            }
        }

        public bool UrlLinkVisibility
        {
            get 
            {
                // Unlike NewsUrl, this also hides the link when the value is empty or only
                // whitespace.
                return NewsInfo.Item.Fields["Url"] != null && NewsInfo.Item.Fields["Url"].Value != null && !string.IsNullOrWhiteSpace((string)NewsInfo.Item.Fields["Url"].Value); 
            }
        }

        public bool IsVisibilityPhoto
        {
            get { return this.NewsInfo.IsVisibilityPhoto; }
        }

        public string NewsHtmlText { get; set; }

        public override void UpdateData()
        {
            var fullData = Nortaren.Mobile.Core.DAL.DataManager.GetItem(this.newsId, CollectionNames["collectionName"]);

            if (fullData == null)
            {
                // A missing item closes the page instead of rendering, so NewsInfo and
                // NewsHtmlText keep their previous values.
                RequestClose(this);
                return;
            }

            this.NewsInfo = new NewsListItemViewModel(this.newsId, CollectionNames);
            // A null localUrl makes the photo come from the URL cache rather than from a
            // caller-supplied path.
            this.FillNewsHtmlText(null);
            RaisePropertyChanged(() => this.NewsInfo);
        }

        public void FillNewsHtmlText(string localUrl)
        {
            string html = string.Empty;

            // The accent color comes from the first item that GetItemsWhere returns for
            // AccentColor in the Metadata collection. First throws if nothing matches.
            string accentColor = ((object)Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere("Parameter", "AccentColor", "Metadata").First().Fields["Value"].Value).ToString();

            if (accentColor[0] != '#')
            {
                accentColor = string.Format("#{0}", accentColor);
            }

            // The length is checked after a '#' may have been added, so an eight-digit ARGB value
            // also has its alpha removed. For example, "FF1A2B3C" becomes "#FF1A2B3C" and then
            // "#1A2B3C".
            if (accentColor.Length == 9)
            {
                accentColor = string.Format("{0}{1}", '#', accentColor.Substring(3, 6));
            }
            html = "<html><head><title></title><meta http-equiv=\"content-type\" content=\"text/html;charset=windows-1251\"><style>@font-face{font-family: \"Roboto\";src: url('Roboto_regular.ttf');}a{color:";
            html += accentColor;
            html += "!important;text-decoration:none!important;}p{font-family: Helvetica Neue, 'Roboto';}img{padding:2pt;border:1pt solid #E2E2E2;background-color:#FFFFFF;}</style></head><body>";
            html += "<p align=\"right\" style=\"color:";
            html += accentColor;
            html += "; margin-bottom: -10pt; font-size:12\">";

            //PublicationDate
            DateTime Date = (DateTime)NewsInfo.Item.Fields["PublicationDate"].Value;
            CultureInfo selectedCulture = new CultureInfo(SettingManager.SelectedLanguage);

            string DateFormat = string.Empty;

            // The comparison is exact and case-sensitive. Any other setting uses the culture's
            // month-day pattern and short time pattern.
            if (SettingManager.SelectedLanguage == "ru-Ru")
            {
                DateFormat = "{0:dd MMMM, HH:mm}";
            }
            else
            {
                DateFormat = "{0:m}, {0:t}";
            }

            // The replacements turn nominative Russian month names into the genitive form that
            // follows a day number, so "Май" becomes "мая". Strings in other languages contain
            // none of these names and pass through unchanged.
            html += string.Format(selectedCulture, DateFormat, Date)
                .Replace("Январь", "января")
                .Replace("Февраль", "февраля")
                .Replace("Март", "марта")
                .Replace("Апрель", "апреля")
                .Replace("Май", "мая")
                .Replace("Июнь", "июня")
                .Replace("Июль", "июля")
                .Replace("Август", "августа")
                .Replace("Сентябрь", "сентября")
                .Replace("Октябрь", "октября")
                .Replace("Ноябрь", "ноября")
                .Replace("Декабрь", "декабря");
            html += "</p>";
            html += "<p style=\"color:#2C2C2C; margin-bottom: 5pt; font-size:16\"><b>";
            // Title, author and URL are escaped with SecurityElement.Escape, so characters such as
            // < or & appear as text and cannot break the markup.
            html += SecurityElement.Escape((string)NewsInfo.Item.Fields["Title"].Value);
            html += "</b></p>";
            html += "<p style=\"color:#2C2C2C; margin-bottom: 5pt; font-size:13\">";
            html += SecurityElement.Escape((string)NewsInfo.Item.Fields["Author"].Value);
            html += "</p>";

            //Photo
            if (localUrl == null)
            {
                if (!string.IsNullOrWhiteSpace((string)NewsInfo.Item.Fields["Photo"].Value))
                {
                    html += "<img width=100% src=\"";
                    // The cached path for the photo URL gets a "file:/" prefix, so the web view
                    // loads the image from local storage.
                    html += "file:/" + GlobalUrlCacher.Cacher.GetUrl((string)NewsInfo.Item.Fields["Photo"].Value);
                    html += "\"/>";
                }
            }
            else
            {
                html += "<img width=100% src=\"";
                // A caller-supplied localUrl is inserted as given, with no file prefix or
                // escaping.
                html += localUrl;
                html += "\"/>";
            }

            //Text
            html += "<p style=\"color:#666666; font-size:13\">";
            // The Text field is appended without escaping, so any markup it contains becomes part
            // of the page.
            html += (string)NewsInfo.Item.Fields["Text"].Value;
            html += "</p>";

            //Url
            if (!string.IsNullOrWhiteSpace((string)NewsInfo.Item.Fields["Url"].Value))
            {
                html += "<p><a style=\"font-size:13\" href=\"";
                html += SecurityElement.Escape((string)NewsInfo.Item.Fields["Url"].Value);
                html += "\">" + LocalizationStrings.NewsProfilePageViewModelGoLink + "</a></p>";
            }
            
            html += "</body></html>";
            this.NewsHtmlText = html;
        }
    }
}
