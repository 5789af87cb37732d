/*
 * Shows one news item as a generated HTML page. Init stores the item id and collection. UpdateData
 * looks the item up, closes the page if it is gone, and wraps it in a NewsListItemViewModel.
 * FillNewsHtmlText then builds the markup from the item's fields and the metadata accent color,
 * and raises change notifications so bound views update.
 */
using System;
using System.Text;
using System.Threading;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using System.Web;

namespace Nortaren.ViewModels.News
{
    public class NewsProfilePageViewModel : DisplayHtmlPageViewModel
    {
        private string collectionName;

        private long newsId;

        public void Init(long id, string collectionName)
		{
			newsId = id;
			this.collectionName = collectionName;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(SettingManager.SelectedLanguage);
		}

	    public NewsListItemViewModel NewsInfo { get; set; }

	    /// <summary>
	    /// Null when there is no item yet or its "Url" field is blank. Otherwise the field is
	    /// parsed into a Uri.
	    /// </summary>
	    public Uri NewsUrl
	    {
	        get
	        {
	            if (NewsInfo != null)
	            {
	                var url = NewsInfo.Item.GetValue<string>("Url");
	                if (!string.IsNullOrWhiteSpace(url))
	                    return new Uri(url);
	            }
	            return null;
	        }
	    }

	    public bool IsVisibilityPhoto
	    {
	        get
	        {
                return NewsInfo != null && NewsInfo.IsVisibilityPhoto;
	        }
	    }

		public string NewsHtmlText { get; set; }

        public override async void UpdateData()
        {
            var item = DataManager.GetItem(newsId, collectionName);
            // An item deleted since navigation closes the page instead of rendering.
            if (item == null)
            {
                Close(this);
                return;
            }

            NewsInfo = new NewsListItemViewModel(newsId, collectionName);
            string localUrl = null;

            // localUrl is null here, so the page uses the item's remote "Photo" address.
            FillNewsHtmlText(localUrl);
            
            RaisePropertyChanged(() => NewsInfo);
            RaisePropertyChanged(() => NewsUrl);
        }

        public void FillNewsHtmlText(string localUrl)
        {
            var builder = new StringBuilder();
            string accentColor = DataManager.GetItemValue<string>("Parameter", "AccentColor", "Metadata");
            // The accent color is normalized to CSS form. A leading '#' is added if absent. A
            // nine-character value is treated as #AARRGGBB and loses its alpha digits: "FF112233"
            // becomes "#FF112233", then "#112233".
            if (accentColor[0] != '#')
            {
                accentColor = String.Format("#{0}", accentColor);
            }
            if (accentColor.Length == 9)
            {
            	accentColor = String.Format("{0}{1}", '#', accentColor.Substring(3, 6));
            }
            // The doubled braces are format-string escapes that produce single CSS braces.
            builder.AppendFormat("<html><head><title></title><meta http-equiv='content-type' content='text/html;charset=windows-1251'><style>@font-face{{font-family: 'Roboto';src: url('Roboto_regular.ttf');}}img{{ width: 100% }} a{{color:{0}!important;text-decoration:none!important;}}p{{font-family: Helvetica Neue, 'Roboto'; margin-left:18px;}}</style></head><body style='background-color:white'>", accentColor);
            builder.AppendFormat("<p style='color:{0}; margin: 10pt 0pt 10pt 18px; font-family: HelveticaNeue-Medium, Helvetica Neue Medium, Roboto Medium; font-size:13'>{1}</p>", accentColor, NewsInfo.PublicationDate);
            // Title, author and URLs are HTML-encoded, so their characters show literally.
            builder.AppendFormat("<p style='color:#2C2C2C; margin: 0pt 0pt 5pt 18px; font-family: HelveticaNeue-Light, Helvetica Neue Light, Roboto Light; font-size:21'>{0}</p>", HttpUtility.HtmlEncode(NewsInfo.Item.GetValue<string>("Title")));
            builder.AppendFormat("<p style='color:#2C2C2C; margin: 0pt 0pt 5pt 18px; font-size:13'>{0}</p>", HttpUtility.HtmlEncode(NewsInfo.Item.GetValue<string>("Author")));
            if (localUrl == null)
            {
                string urlPhoto = NewsInfo.Item.GetValue<string>("Photo");
                if (!string.IsNullOrEmpty(urlPhoto))
                    builder.AppendFormat("<img width='100%' src='{0}' />", HttpUtility.HtmlEncode(urlPhoto));
            }
            else
            {
                builder.AppendFormat("<img width='100%' src='{0}' />", HttpUtility.HtmlEncode(localUrl));
            }
            // Text is inserted without encoding, so any markup it carries is rendered.
            builder.AppendFormat("<p style='color:#666666; font-size:13'>{0}</p>", NewsInfo.Item.GetValue<string>("Text"));
            var url = NewsInfo.Item.GetValue<string>("Url");
            if (!string.IsNullOrEmpty(url))
            {
                builder.AppendFormat("<p><a style='font-size:13' href='{0}'>{1}</a></p>", HttpUtility.HtmlEncode(url), LocalizationStrings.NewsProfilePageViewModelGoLink);
            }
            builder.Append("</body></html>");
            NewsHtmlText = builder.ToString();
            RaisePropertyChanged(() => NewsHtmlText);
        }
    }
}
