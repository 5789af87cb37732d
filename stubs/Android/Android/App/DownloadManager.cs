// Stand-in of the device (Mono.Android): Android.App.DownloadManager; downloads really fetch the file (HTTP or file:) into external storage, then the completion broadcast is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.StandIn;

namespace Android.App
{
	[Flags] public enum DownloadStatus { Pending = 1, Running = 2, Paused = 4, Successful = 8, Failed = 16 }

	public class DownloadManager : Java.Lang.Object
	{
		public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
		public const string ExtraDownloadId = "extra_download_id";
		public const string ColumnId = "_id", ColumnStatus = "status", ColumnLocalUri = "local_uri", ColumnUri = "uri", ColumnTitle = "title", ColumnMediaType = "media_type", ColumnReason = "reason", ColumnTotalSizeBytes = "total_size";

		public static readonly DownloadManager Instance = new DownloadManager();
		static readonly HttpClient http = new HttpClient();
		readonly Dictionary<long, Row> rows = new Dictionary<long, Row>();
		long nextId = 1;

		class Row { public long Id; public Request Request; public DownloadStatus Status = DownloadStatus.Pending; public string Local, Mime; public long Size; public int Reason; public Task Task; }

		public class Request : Java.Lang.Object
		{
			internal readonly Android.Net.Uri Uri;
			internal string Destination, Title;
			public Request(Android.Net.Uri uri) { Uri = uri; }
			public Request SetDestinationInExternalPublicDir(string dirType, string subPath) { Destination = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(dirType).AbsolutePath, subPath.TrimStart('/')); return this; }
			public Request SetTitle(string title) { Title = title; return this; }
		}

		public class Query : Java.Lang.Object
		{
			internal long[] Ids;
			public Query SetFilterById(params long[] ids) { Ids = ids; return this; }
		}

		public long Enqueue(Request request)
		{
			Row row;
			lock (rows)
			{
				row = new Row { Id = nextId++, Request = request };
				// As on a device, the local URI is the destination asked for from the start, also for a download that fails.
				row.Local = "file://" + (request.Destination ?? Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, request.Uri.LastPathSegment ?? ("download" + row.Id)));
				rows[row.Id] = row;
			}
			row.Task = Task.Run(() => Download(row));
			return row.Id;
		}

		async Task Download(Row row)
		{
			var req = row.Request;
			var dest = new Uri(row.Local).LocalPath;
			row.Status = DownloadStatus.Running;
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(dest));
				// A file: source is copied here; Android's Request constructor throws for any
				// scheme but http and https.
				if (req.Uri.Scheme == "file") File.Copy(req.Uri.Path, dest, true);
				else
				{
					var msg = new HttpRequestMessage(HttpMethod.Get, req.Uri.ToString());
					using (var resp = await http.SendAsync(msg))
					{
						if (!resp.IsSuccessStatusCode) throw new HttpRequestException("HTTP " + (int)resp.StatusCode);
						if (row.Mime == null && resp.Content.Headers.ContentType != null) row.Mime = resp.Content.Headers.ContentType.MediaType;
						using (var f = File.Create(dest)) await resp.Content.CopyToAsync(f);
					}
				}
				row.Size = new FileInfo(dest).Length;
				row.Status = DownloadStatus.Successful;
			}
			catch (Exception e)
			{
				row.Status = DownloadStatus.Failed;
				// Every failure gets the same reason here; Android reports the HTTP status for
				// HTTP errors and a cause-specific code otherwise.
				row.Reason = 1000;
				Android.Util.Log.Warn("DownloadManager", req.Uri + ": " + e.Message);
			}
			var done = new Intent(ActionDownloadComplete);
			done.PutExtra(ExtraDownloadId, row.Id);
			Device.Application.SendBroadcast(done);
		}

		public int Remove(params long[] ids)
		{
			int n = 0;
			// Only a finished file is deleted here; Android also deletes the partly downloaded
			// file of a removed download.
			lock (rows) foreach (var id in ids) { Row r; if (rows.TryGetValue(id, out r)) { rows.Remove(id); n++; if (r.Local != null && r.Status == DownloadStatus.Successful) File.Delete(new Uri(r.Local).LocalPath); } }
			return n;
		}

		public ICursor InvokeQuery(Query query)
		{
			// Android's cursor has further columns, such as bytes_so_far and
			// last_modified_timestamp, which give index -1 here.
			var columns = new[] { ColumnId, ColumnStatus, ColumnLocalUri, ColumnUri, ColumnTitle, ColumnMediaType, ColumnReason, ColumnTotalSizeBytes };
			var cursor = new MatrixCursor(columns);
			List<Row> list;
			lock (rows) list = rows.Values.Where(r => query.Ids == null || query.Ids.Contains(r.Id)).ToList();
			foreach (var r in list)
				cursor.AddRow(new object[] { r.Id, (int)r.Status, r.Local, r.Request.Uri.ToString(), r.Request.Title, GetMime(r), r.Reason, r.Size });
			return cursor;
		}

		public string GetMimeTypeForDownloadedFile(long id) { Row r; lock (rows) rows.TryGetValue(id, out r); return r == null || r.Status != DownloadStatus.Successful ? null : GetMime(r); }

		static readonly Dictionary<string, string> mimes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".pdf", "application/pdf" }, { ".doc", "application/msword" }, { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
			{ ".xls", "application/vnd.ms-excel" }, { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" }, { ".ppt", "application/vnd.ms-powerpoint" },
			{ ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" }, { ".mp4", "video/mp4" }, { ".mp3", "audio/mpeg" },
			{ ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" }, { ".txt", "text/plain" }, { ".html", "text/html" }
		};
		static string GetMime(Row r)
		{
			if (r.Mime != null) return r.Mime;
			string m;
			return mimes.TryGetValue(Path.GetExtension(r.Request.Uri.LastPathSegment ?? ""), out m) ? m : "application/octet-stream";
		}

		// Waits for the downloads started so far (for the host and tests).
		public void WaitAll() { Task[] tasks; lock (rows) tasks = rows.Values.Select(r => r.Task).Where(t => t != null).ToArray(); Task.WaitAll(tasks); }
	}
}
