namespace Nortaren.ViewModels
{
    using System;

    using Cirrious.CrossCore;
    using Cirrious.MvvmCross.Plugins.Email;
    using Cirrious.MvvmCross.Plugins.WebBrowser;
    using Cirrious.MvvmCross.ViewModels;

    using global::Nortaren.ViewModels.Helpers;

    /// <summary>
    /// ViewModel za prikaz HTML-stranice učitane s nekog URL-a
    /// </summary>
    public abstract class DisplayHtmlPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// Adresa podatka koji se učitava
        /// </summary>
        protected string url;

        /// <summary>
        /// Prazan konstruktor
        /// </summary>
        public DisplayHtmlPageViewModel()
        {
        }

        /// <summary>
        /// Konstruktor s jezgrenim vrijednostima
        /// </summary>
        /// <param name="url">Adresa podatka koji se učitava</param>
        /// <param name="useLocalBrowser">Postavlja koristiti li se ugrađeni WebView(true)
        /// ili URL se otvara s nekom pretražvačem u operacijskom sustavu(false)</param>
        public DisplayHtmlPageViewModel(string url, bool useLocalBrowser = false)
        {
            this.Init(url, useLocalBrowser);
        }

        /// <summary>
        /// Inicijalizira ViewModel s svim jezgrenim varijablama
        /// </summary>
        /// <param name="url">Adresa s koje se učitava prikazani HTML</param>
        /// <param name="useLocalBrowser">Postavlja koristiti li se ugrađeni WebView(true)
        /// ili URL se otvara s nekom pretražvačem u operacijskom sustavu(false)</param>
        public void Init(string url, bool useLocalBrowser)
        {
            this.url = url;
            this.UseLocalBrowser = useLocalBrowser;
        }

        /// <summary>
        /// Delegat koji određuje način otvranja URL-a.
        /// Prvo pokušava otvriti URL kao aplikacijski (vidi Nortaren.ViewModels.Helpers.ApplicationUriHelper), u tom slučaju se vraća true. Ako URL nije
        /// aplikacijski provjerava se u URL-u se nalaze "http:", "https:", "mailto:" i ovisno o tomu poziva se URI handler 
        /// te vraća true. Ako se koristi ugrađeni WebView, otvara se lokalni WebView te se vraća false.
        /// </summary>
        public Func<string, bool> GoItemOrUrl
        {
            get
            {
                return this.OpenUrl;
            }
        }

        /// <summary>
        /// Dohvaća i postavlja ovaj URL adresu
        /// </summary>
        public string Url
        {
            get
            {
                return this.url;
            }

            protected set
            {
                if (this.url == value)
                {
                    return;
                }

                this.url = value;
                this.RaisePropertyChanged(() => this.Url);
            }
        }

        /// <summary>
        /// Dohvaća i postavlja da li se koristi ugrađeni WebView,
        /// odn da li se HTML sadržaj prikazuje unutar aplikacije
        /// </summary>
        public bool UseLocalBrowser { get; set; }
        
        /// <summary>
        /// Posjećuje URL
        /// </summary>
        /// <param name="urlToOpen">Url adresa koja se posjećuje</param>
        /// <returns>Da li se uspješno posjetio URL</returns>
        public bool OpenUrl(string urlToOpen)
        {
            // provjeravamo je li link aplikacijski
            if (ApplicationUriHelper.OpenApplicationUrl(urlToOpen) == true)
            {
                return true;
            }

            string[] urlPart = urlToOpen.Split('/');

            if (urlPart[0] == "http:" || urlPart[0] == "https:")
            {
                if (this.UseLocalBrowser)
                {
                    this.ShowViewModel<LocalWebBrowserViewModel>(new
                    {
                        url = urlToOpen
                    });
                }
                else
                {
                    Cirrious.MvvmCross.Plugins.WebBrowser.PluginLoader.Instance.EnsureLoaded();
                    var browserTask = Mvx.Resolve<IMvxWebBrowserTask>();
                    browserTask.ShowWebPage(urlToOpen);
                    return true;
                }

                return false;
            }

            if (urlToOpen.Contains("mailto:"))
            {
                Cirrious.MvvmCross.Plugins.Email.PluginLoader.Instance.EnsureLoaded();
                var emailTask = Mvx.Resolve<IMvxComposeEmailTask>();
                emailTask.ComposeEmail(urlToOpen.Replace("mailto:", string.Empty), null, string.Empty, string.Format(LocalizationStrings.FileListItemViewModelSendText, LocalizationStrings.ApplicationTitle));
                return true;
            }

            return false;
        }
    }
}
