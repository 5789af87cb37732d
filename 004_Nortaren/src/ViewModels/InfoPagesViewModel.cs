/*
 * Shows one of several HTML info pages listed in the Metadata parameter named by infoPageType.
 * UpdateData reads that parameter's lines, each a parameter name followed by a display title. It
 * looks up each named parameter's value as a page URL and fills InfoPages with title-to-URL pairs.
 * It then reopens the previously selected page if it still exists, or falls back to the first. The
 * view switches pages by index through InfoTypeSwitchCommand and routes link taps to the base
 * OpenUrl through GoItemOrUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.Commands;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels
{
    public class InfoPagesViewModel : DisplayHtmlPageViewModel
    {
        #region Properties

        public static string StaticTitle { get { return Nortaren.Localization.LocalizationStrings.Instance.InfoPagesViewModelStaticTitle; } }

        public static string StaticPartnersTitle { get { return Nortaren.Localization.LocalizationStrings.Instance.InfoPagesViewModelStaticPartnersTitle; } }

        /// <summary>
        /// Only the exact type "InfoPages" gets the info title; any other type shows the partners
        /// title.
        /// </summary>
        public override string Title {
            get { return infoPageType == "InfoPages" ? Nortaren.Localization.LocalizationStrings.Instance.InfoPagesViewModelTitle : Nortaren.Localization.LocalizationStrings.Instance.InfoPagesViewModelStaticPartnersTitle; } 
        }

        /// <summary>
        /// Rebuilt from the dictionary keys on every get. InfoTypeSwitchCommand indexes into this
        /// list, so its order must match what the view shows.
        /// </summary>
        public List<string> PageTitles { get { return InfoPages.Keys.ToList(); } }

        public bool CanZoom { get; set; }
        
        public Dictionary<string, string> InfoPages { get; set; }

        public string SelectedInfoGroup { get; set; }

        public ICommand InfoTypeSwitchCommand
        {
            get
            {
                // Negative indices, such as a cleared selection, are ignored. A valid index stores
                // that page's URL, not its title.
                return new MvxRelayCommand<int>((int index) =>
                    {
                        if (index >= 0)
                        {
                            SelectedInfoGroup = InfoPages[PageTitles[index]];
                            RaisePropertyChanged("SelectedInfoGroup");
                        }
                    });
            }
        }

        public Func<string, bool> GoItemOrUrl
        {
            get
            {
                return (url) =>
                    {
                        return OpenUrl(url);
                    };
            }
        }

        #endregion

        #region Constructors

        public InfoPagesViewModel(string infoPageType, string blockFlayoutGestures, string canZoom)
            : base("")
        {
            // Each flag is compared case-insensitively with "true", so null or any other text
            // gives false.
            this.CanZoom = (canZoom ?? "false").ToLower() == bool.TrueString.ToLower();
            this.BlockFlayoutGestures = (blockFlayoutGestures ?? "false").ToLower() == bool.TrueString.ToLower();
            // Set before the UpdateData call below, which reads it.
            this.infoPageType = infoPageType;

            InfoPages = new Dictionary<string, string>();

            UpdateData();
        }

        #endregion

        #region Load confetence data

        private string infoPageType;

        public override void UpdateData()
        {
            // If the parameter is missing, the existing pages are kept. If its value is empty, the
            // pages are cleared and nothing else changes.
            var infoPagesParameter = DataManager.GetItemsWhere("Parameter", infoPageType, "Metadata").FirstOrDefault();
            if (infoPagesParameter == null)
            {
                return;
            }
            InfoPages.Clear();
            var infoPagesValue = infoPagesParameter.Fields["Value"].Value;
            if (string.IsNullOrEmpty((string)infoPagesValue))
            {
                return;
            }
            string[] infoPagesStrings = infoPagesParameter.Fields["Value"].Value.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string infoPagesString in infoPagesStrings)
            {
                // Each line splits at its first space. For example, "AboutUrl About us" looks up
                // the "AboutUrl" parameter for the URL and stores it under "About us". An
                // exception is raised by a line without a space, by a named parameter that does
                // not exist (First throws) or by a repeated title (Add throws).
                int spliteIndex = infoPagesString.IndexOf(' ');
                string infoPageTypeName = infoPagesString.Substring(0, spliteIndex);
                string url = (string)DataManager.GetItemsWhere("Parameter", infoPageTypeName, "Metadata").First().Fields["Value"].Value;

                InfoPages.Add(infoPagesString.Substring(spliteIndex + 1), url);
            }

            // With no pages, the default pair gives a null Url.
            var firstInfoPage = InfoPages.FirstOrDefault();
            if (this.selectedInfoPageTitle == null || !InfoPages.ContainsKey(this.selectedInfoPageTitle))
            {
                Url = firstInfoPage.Value;
            }
            else
            {
                OpenInfoPage(this.selectedInfoPageTitle);
            }

            RaisePropertyChanged("InfoPages");
            RaisePropertyChanged("PageTitles");
        }

        private string selectedInfoPageTitle;

        /// <summary>
        /// Throws KeyNotFoundException for an unknown title. It remembers the title so the next
        /// UpdateData reopens the same page.
        /// </summary>
        public void OpenInfoPage(string pageTitle)
        {
            Url = InfoPages[pageTitle];
            this.selectedInfoPageTitle = pageTitle;
        }
        #endregion
    }
}
