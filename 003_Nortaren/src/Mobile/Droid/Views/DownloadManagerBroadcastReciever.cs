/*
 * Receives the system download-complete broadcast and republishes it through the static
 * DownloadCompleted event, but only for ids that SettingManager holds as a setting key.
 * GetDownloadedEventArgs queries DownloadManager for that id and packs status, URIs and MIME type
 * into a DownloadedEventArgs. That lookup is public and static, so it can also be used outside a
 * broadcast.
 */
using System;
using Android.App;
using Android.Content;
using Android.Database;
using Nortaren.Mobile.Core.BL.Managers;

namespace Nortaren.Mobile.Droid.Views
{
	[BroadcastReceiver]
	[IntentFilter(new[] { DownloadManager.ActionDownloadComplete })]
	public class DownloadManagerBroadcastReciever : BroadcastReceiver
	{		
         public override void OnReceive (Context context, Intent intent)
        {
            var action = intent.Action;
            if (action != DownloadManager.ActionDownloadComplete)
                return;
            // A missing id reads as 0, which then passes only if "0" is a stored setting key.
            var downloadId = intent.GetLongExtra(DownloadManager.ExtraDownloadId, 0);
            var args = GetDownloadedEventArgs(context, downloadId);
            if (args != null)
            {
                DownloadCompleted.Invoke(this, args);
            }
        }

        public static DownloadedEventArgs GetDownloadedEventArgs(Context context, long downloadId)
        {
            // The id's decimal string is the key, so download 42 is reported only if setting "42"
            // exists.
            if (!SettingManager.ContainsSetting(downloadId.ToString()))
                return null;
            var downloadManager = context.GetSystemService(Context.DownloadService) as DownloadManager;
            var query = new DownloadManager.Query();
            query.SetFilterById(downloadId);
            var cursor = downloadManager.InvokeQuery(query);
            try
            {
                if (!cursor.MoveToFirst())
                    return null;
                int statusColumn = cursor.GetColumnIndex(DownloadManager.ColumnStatus);
                DownloadStatus downloadStatus;
                // The raw status int is converted through its decimal string, so 8 becomes
                // (DownloadStatus)8.
                Enum.TryParse(cursor.GetInt(statusColumn).ToString(), out downloadStatus);

                string mime = downloadManager.GetMimeTypeForDownloadedFile(downloadId);

                // LocalFilePath receives the ColumnLocalUri value, which is a URI string rather
                // than a bare path.
                return new DownloadedEventArgs()
                {
                    DownloadId = downloadId,
                    LocalFilePath = cursor.GetString(cursor.GetColumnIndex(DownloadManager.ColumnLocalUri)),
                    FileUrl = cursor.GetString(cursor.GetColumnIndex(DownloadManager.ColumnUri)),
                    FileType = mime,
                    Status = downloadStatus
                };
            }
            finally
            {
                // Runs on every path, including the early return for an empty result.
                cursor.Close();
            }
        }

        // The empty default handler lets Invoke run with no subscribers. Because the event is
        // static, it keeps each subscriber referenced until that subscriber unsubscribes.
        public static event EventHandler<DownloadedEventArgs> DownloadCompleted = (param0, param1) => { };
	}
}
