using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Nortaren.ApplicationObjects;
using ZXing.Mobile;

namespace Nortaren.Mobile.Droid.Services
{
	/// <summary>
	/// Scans a barcode with the camera; the result is the code's text, or an empty text (a link to nothing) when the scan is cancelled.
	/// </summary>
	public class ZXingScannerTask : IZXingScannerTask
	{
		public async Task<string> Scan()
		{
			var scanner = new MobileBarcodeScanner(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity);
			var result = await scanner.Scan();
			return result != null ? result.Text : string.Empty;
		}
	}
}
