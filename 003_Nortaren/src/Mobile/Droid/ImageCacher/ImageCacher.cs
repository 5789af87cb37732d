/*
 * Finds image files already stored for the current conference and serves image URLs through
 * IUrlCacher. A stored file is named by the uppercase hex MD5 of its source URL and sits one
 * folder below a per-conference folder, which is itself named by hashing the conference's
 * InternalName, or "global" when no conference is set. GetUrl swaps a URL for a found file and
 * otherwise returns it unchanged. LoadAsync only starts an image request and reports how it ended.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Nortaren.Mobile.Core.SAL;
using Nortaren.Mobile.Core.BL.Managers;
using Cirrious.MvvmCross.Plugins.DownloadCache;
using Android.Graphics;
using Java.Net;
using Android.OS;
using Path = System.IO.Path;

namespace Nortaren.Mobile.Droid.ImageCacher
{
	
	public class ImageCacher : IUrlCacher
	{
		const string ApplicationDataDirectoryName = "Nortaren";
		/// <summary>
		/// One MD5 instance is created in the constructor and reused by every ConvertUrlToName
		/// call.
		/// </summary>
		MD5 md5Calculator;
		public ImageCacher ()
		{
			md5Calculator = MD5.Create ();
		}
		#region IUrlCacher implementation
		public long GetSizeInCache (string url, byte cachePriority = 0)
		{
			// Always returns long.MinValue and reads neither argument.
			return long.MinValue;
		}
		public string GetUrl (string url)
		{
			string returnValue = url;
			var file = FindFile (url);
			if (file != null)
				returnValue = file.ToString ();
			return returnValue;
		}
		/// <summary>
		/// Only url is used. The task completes with an empty string when the request raises
		/// Complete and with null when it raises Error.
		/// </summary>
		public Task<string> LoadAsync (string url, byte cachePriority = 0, string conferenceName = "")
		{
			var request = new MvxImageRequest<Bitmap>(url);

			var tcs = new TaskCompletionSource<string>();
			request.Complete+= (sender, args) => tcs.SetResult("");
			request.Error += (sender, args) => tcs.SetResult(null);
			request.Start();
			return tcs.Task;
		}
		#endregion
		public URI FindFile(string source)
		{

			URI returnValue;
			var conferenceDirectoryName = string.Empty;

			if (EntitiesManager.CurrentConference != null)
				conferenceDirectoryName = EntitiesManager.CurrentConference.InternalName;
			else
				conferenceDirectoryName = "global";
			var externalStorageDirectory = Path.Combine(
				Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, ApplicationDataDirectoryName, ConvertUrlToName(conferenceDirectoryName));
			var internalStorageDirectory = Path.Combine(
				System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal),
				ApplicationDataDirectoryName, ConvertUrlToName(conferenceDirectoryName));
			List<string> directories = new List<string> ();
			if (Directory.Exists (externalStorageDirectory))
				directories.AddRange (Directory.EnumerateDirectories (externalStorageDirectory));
			if (Directory.Exists (internalStorageDirectory))
				directories.AddRange (Directory.EnumerateDirectories (internalStorageDirectory));
			// External-storage subfolders are listed first, so a file found in both places
			// resolves to the external copy. A failure inside one folder moves on to the next, and
			// no match or no existing base folder gives null.
			foreach (var directory in directories) {
				try {
					string file = ConvertUrlToName(source);
					if (File.Exists(Path.Combine(directory, file))) {
						returnValue = URI.Create (Path.Combine(directory, file));
						return returnValue;
					}
				} catch {
					continue;
				}
			}
			return null;
		}
		string ConvertUrlToName(string source)
		{
			// Each of the 16 digest bytes becomes two uppercase hex digits ("X2", so 10 becomes
			// "0A"), which gives a 32-character name.
			Byte[] buffer = md5Calculator.ComputeHash (Encoding.ASCII.GetBytes (source));
			StringBuilder sb = new StringBuilder ();
			for (int i = 0; i < buffer.Length; i++)
				sb.Append (buffer[i].ToString ("X2"));
			return sb.ToString ();
		}
	}
}
