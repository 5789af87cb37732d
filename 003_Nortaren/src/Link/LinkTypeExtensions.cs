/*
 * Classifies link URLs by scheme prefix or file extension, and tells whether a link type denotes a
 * file.
 */
using System;
using System.IO;

namespace Nortaren.Link
{
	public static class LinkTypeExtensions
	{
		/// <summary>
		/// Any type other than website, phone or email counts as a file.
		/// </summary>
		public static bool IsFile(this LinkType type)
		{
			switch (type)
			{
				case LinkType.WebSite:
				case LinkType.Phone:
				case LinkType.Email:
					return false;
				default:
					return true;
			}
		}

		public static LinkType Parse(string url)
		{
			if (url.StartsWith("callto:"))
			{
				return LinkType.Phone;
			}
			if (url.StartsWith("mailto:"))
			{
				return LinkType.Email;
			}

			// The query and fragment are cut off before the extension is taken and lowercased, so
			// "a/B.PDF?x=1" gives ".pdf". A URL with no path whose host ends in ".com" yields
			// ".com", which falls through to WebSite.
			var extension = Path.GetExtension(url.Split('?', '#')[0]).ToLowerInvariant();
			if (string.IsNullOrEmpty(extension))
			{
				return LinkType.WebSite;
			}

			switch (extension)
			{
				case ".mp4":
					return LinkType.FileMp4;
				case ".pdf":
					return LinkType.FilePdf;
				case ".docx":
					return LinkType.FileDocx;
				case ".doc":
					return LinkType.FileDoc;
				case ".xlsx":
					return LinkType.FileXlsx;
				case ".xls":
					return LinkType.FileXls;
				case ".ppt":
					return LinkType.FilePpt;
				// .pptx, .ppsx and .pps all map to FilePptx; only .ppt maps to FilePpt.
				case ".pptx":
				case ".ppsx":
				case ".pps":
					return LinkType.FilePptx;
				default:
					return LinkType.WebSite;
			}
		}
	}
}
