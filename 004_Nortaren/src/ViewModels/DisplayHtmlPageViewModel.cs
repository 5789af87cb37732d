/*
 * Base for pages that show HTML: it holds the page address in Url and decides how a tapped link is
 * opened. OpenUrl maps links on the app's own host to in-app profile pages. It sends web links to
 * the browser plugin and mailto links to the e-mail plugin, and returns false for anything it does
 * not handle.
 */
using Nortaren.ViewModels;
using System;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ViewModels.Experts;
using Nortaren.ViewModels.Program.EventProfile;
using Nortaren.ViewModels.Areas;
using Nortaren.ViewModels.Catalog;
using Cirrious.MvvmCross.ExtensionMethods;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Cirrious.MvvmCross.Plugins.Email;

namespace Nortaren.ViewModels
{
    public abstract class DisplayHtmlPageViewModel
        : BasePageViewModel
    {
        // Empty ctor required for Mvx instatiation on Android because of bundle params constructors
        public DisplayHtmlPageViewModel()
        {
        }

        public DisplayHtmlPageViewModel(string url)
        {
            this.url = url;
        }

        protected string url;
        public string Url
        {
            get
            {
                return url;
            }

            // Raises a change notification only when the address actually changes.
            protected set
            {
                if (url == value)
                {
                    return;
                }

                url = value;
                RaisePropertyChanged("Url");
            }
        }

        public bool OpenUrl(String url)
        {
            var parts = url.Split('/');
            if (parts.Count() > 3 && parts[2] == "apps.eventguide.example")
            {
                // Own-host links with fewer than six parts carry no id and are not handled.
                if (parts.Count() <= 5)
                {
                    return false;
                }

                var type = parts[4];
                var value = parts[5];

                // Each type opens its profile page with the id plus source names for the related
                // data; an unknown type falls through to false.
                if (type == "Participants")
                {
                    RequestNavigate<ExpertProfilePageViewModel>(new { expertId = value, source = "Participants", sourceRelated = "Events" });
                    return true;
                }

                if (type == "Events")
                {
                    RequestNavigate<EventProfilePageViewModel>(new { eventId = value, source = "Events", sourceRelated = "Areas", sourceRelated2 = "Experts", sourceRelated3 = "EventTags" });
                    return true;
                }
                if (type == "Areas")
                {
                    RequestNavigate<AreaProfilePageViewModel>(new { areaId = value, source = "Areas", sourceRelated = "Events" });
                    return true;
                }
                if (type == "Catalog")
                {
                    RequestNavigate<CatalogItemProfilePageViewModel>(new { catalogItemId = value, source = "Catalog", sourceRelated = "Participants" });
                    return true;
                }
            } else   
            {
                // Checked only for other hosts; parts[0] is the scheme with its colon.
                if (parts[0] == "http:" || parts[0] == "https:")
                {
                    // The plugin is loaded before GetService so that its service is registered
                    // when it is resolved.
                    Cirrious.MvvmCross.Plugins.WebBrowser.PluginLoader.Instance.EnsureLoaded();
                    var task = this.GetService<IMvxWebBrowserTask>();
                    task.ShowWebPage(url);
                    return true;
                }

                if (url.Contains("mailto:"))
                {
                    Cirrious.MvvmCross.Plugins.Email.PluginLoader.Instance.EnsureLoaded();
                    IMvxComposeEmailTask email = this.GetService<IMvxComposeEmailTask>();
                    // The recipient is the link with mailto: removed. The body is the footer text
                    // formatted with ApplicationTitle, with no cc, an empty subject and plain
                    // text.
                    email.ComposeEmail(url.Replace("mailto:", ""), null, "", string.Format(this.LocalizationStrings.FileListItemViewModelSendText, this.LocalizationStrings.ApplicationTitle), false);
                    return true;
                }
            }
            return false;
        }
    }
}
