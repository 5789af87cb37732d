/*
 * Formats a DateTime as a short time in the saved language by switching the current thread's
 * culture before formatting.
 */
using System;
using System.Globalization;
using System.Threading;
using Cirrious.CrossCore.Converters;
using Nortaren.Mobile.Core.BL.Managers;

namespace Nortaren.Converters
{
	public class EventTimeToShotConverterClass : IMvxValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The culture assignment stays on the calling thread after this call returns.
			Thread.CurrentThread.CurrentCulture = new CultureInfo(SettingManager.SelectedLanguage);

			return string.Format("{0:t}", (value as DateTime?).Value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
