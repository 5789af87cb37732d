/*
 * Holds the details of one finished download, filled by GetDownloadedEventArgs and passed to
 * DownloadCompleted subscribers.
 */
using Android.App;

namespace Nortaren.Mobile.Droid.Views
{
	public class DownloadedEventArgs 
	{
		public long DownloadId { get; set; }
		public string LocalFilePath { get; set; } 
		public string FileUrl { get; set; }
		public string FileType {get;set;}
		public DownloadStatus Status { get; set; } 
		 
		public DownloadedEventArgs ()
		{
		}
	}
}
