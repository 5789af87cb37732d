/*
 * Supplies the home page with its logo, title, formatted conference dates and bar banner. Logo and
 * Title are read from "Metadata" parameters. Date is built from the current conference's start and
 * end in the selected language. BarBanner comes from the shared AdvertisingManager instance.
 * Bindings refresh through change notifications: UpdateData raises them for the text values, and
 * any advertising change raises one for the banner.
 */
using Cirrious.MvvmCross.ViewModels;
using System;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Cirrious.MvvmCross.Plugins.Messenger;
using System.Linq.Expressions;
using Nortaren.ViewModels.ApplicationObjects;
using System.Globalization;
using Nortaren.Mobile.Core.SAL;
using System.ComponentModel;
using Nortaren.Mobile.Core;

namespace Nortaren.ViewModels
{
    [NortarenMenuIgnore]
    public class HomeViewModel : BasePageViewModel
    {
        #region Constructors
        public HomeViewModel()
		{
			// The subscription goes through a WeakEventHandler wrapper, and every advertising
			// property change, whatever its name, raises BarBanner again.
			AdvertisingManager.Instance.PropertyChanged += new WeakEventHandler<PropertyChangedEventArgs>(OnAdvertisingPropertyChanged).Handler;
        }

        private void OnAdvertisingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("BarBanner");
        }
        
		#endregion
        
		#region Properties

		public String Logo
		{
			get
			{
				return DataManager.GetItemValue<String>("Parameter","LogoUrl","Metadata");
			}
		}

        public override String Title
        {
            get
            {
                return DataManager.GetItemValue<String>("Parameter", "Title", "Metadata"); 
            }
        }

		public String Date
		{
			get
			{
				// Start and end are formatted to text and parsed back into DateTime, so any value
				// whose text form DateTime.Parse accepts works here.
				var currentConferencieDateFrom = DateTime.Parse(String.Format("{0}", EntitiesManager.CurrentConference.StartDate));
				var currentConferencieDateTo = DateTime.Parse(String.Format("{0}", EntitiesManager.CurrentConference.EndDate));
				// The language code also sets the formatting culture. The Russian templates are
				// chosen only for the exact, case-sensitive code "ru-Ru".
				var culture = new CultureInfo(SettingManager.SelectedLanguage);
				String resultTemplate;
				// There are four cases, from narrowest to widest: same day, same month and year,
				// same year, and different years. Each case shows shared parts only once.
				if (currentConferencieDateFrom.Date == currentConferencieDateTo.Date)
				{
					resultTemplate = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM yyyy}" : "{0:m}, {0:yyyy}";
					return string.Format(culture, resultTemplate, currentConferencieDateFrom);
				}

				if (currentConferencieDateFrom.Month == currentConferencieDateTo.Month && currentConferencieDateFrom.Year == currentConferencieDateTo.Year)
				{
					// Written with a leading space, " d" is a custom day-of-month format rather
					// than the standard short-date "d". With en-US, days 3 to 5 of one month read
					// "<month> 3 - 5, <year>".
					resultTemplate = SettingManager.SelectedLanguage == "ru-Ru" ? "{0: d} - {1:d MMMM yyyy}" : "{0:m} -{1: d}, {0:yyyy}";
					return string.Format(culture, resultTemplate, currentConferencieDateFrom, currentConferencieDateTo);
				}

				if (currentConferencieDateFrom.Year == currentConferencieDateTo.Year)
				{
					resultTemplate = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM} - {1:d MMMM yyyy}" : "{0:m} - {1:m}, {0:yyyy}";
					return string.Format(culture, resultTemplate, currentConferencieDateFrom, currentConferencieDateTo);
				}

				resultTemplate = SettingManager.SelectedLanguage == "ru-Ru" ? "{0:d MMMM yyyy} - {1:d MMMM yyyy}" : "{0:m}, {0:yyyy} - {1:m}, {1:yyyy}";
				// Only this branch replaces nominative month names with their lowercase genitive
				// forms.
				return string.Format(culture, resultTemplate, currentConferencieDateFrom, currentConferencieDateTo).
					Replace("Январь", "января").Replace("Февраль", "февраля").Replace("Март", "марта").
					Replace("Апрель", "апреля").Replace("Май", "мая").Replace("Июнь", "июня").
					Replace("Июль", "июля").Replace("Август", "августа").Replace("Сентябрь", "сентября").
					Replace("Октябрь", "октября").Replace("Ноябрь", "ноября").Replace("Декабрь", "декабря");
			}
		}

        public BannerViewModel BarBanner
        {
            get
            {
                return AdvertisingManager.Instance.BarBanner;
            }
        }

		#endregion
        
		#region Methods

        public override void UpdateData()
		{
            RaisePropertyChanged("Logo");
            RaisePropertyChanged("Title");
            RaisePropertyChanged("Date");
            RaisePropertyChanged("Description");
		}

        protected override void ConferenceUpdateFinished()
        {
            base.ConferenceUpdateFinished();
        }

	    #endregion
    }
}
