/*
 * Wraps an HTML fragment in a full page whose stylesheet colors headings and links with the
 * AccentColor value from the Metadata Parameter collection. Any doctype, html and head markup
 * already in the fragment is stripped first, so the result has one head.
 */
using System;
using System.Collections.ObjectModel;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;
using System.Linq;

namespace Nortaren.Converters
{
	public class HtmlConverter
	{
		public String StyleHtmlConverter(String text)
		{
			var result = "";

			text = text.Replace("<!DOCTYPE html>", "");
			text = text.Replace("<html>", "");
			text = text.Replace("</html>", "");

			// Cuts from "<head>" through "</head>"; the +7 is the length of "</head>", so the
			// closing tag goes too, and leftover tags are removed below.
			if (text.Contains("<head>") && text.IndexOf("</head>") > text.IndexOf("<head>"))
			{
				text = text.Remove(text.IndexOf("<head>"), text.IndexOf("</head>") - text.IndexOf("<head>") + 7);
			}
			text = text.Replace("<head>", "");
			text = text.Replace("</head>", "");
			// First throws when no AccentColor parameter exists, so that item must be present.
			var color =
				((KeyedCollection<string, IBusinessEntityField>)DataManager.GetItemsWhere("Parameter", "AccentColor", "Metadata").First().Fields)["Value"].Value.ToString();

			if (color[0] != '#')
				color = "#" + color;

			// A nine-character value loses the two digits after '#', e.g. "#FF5E5E5E" becomes
			// "#5E5E5E".
			if (color.Length == 9)
				color = "#" + color.Substring(3, 6);

			result += "<!DOCTYPE html><html><head><title></title>";
			result += "<meta content=\"text/html;charset=utf-8\" http-equiv=\"content-type\">";
			result += "<meta content=\"minimum-scale=1.0, maximum-scale=1.0, user-scalable=no\" name=\"viewport\" />";
			result += "<style type=\"text/css\">";
			result += "@font-face {\tfont-family: \"Roboto\"; src: url('Roboto_regular.ttf');}";
			result += "body {background-color: transparent;\tfont-family: Helvetica Neue, 'Roboto', Arial, Helvetica, sans-serif;\tcolor: #666666;\tfont-size: 12pt;}";
			result += "h1 {\tcolor:"+ color + ";\tfont-size: 16pt;}";
			result += "h2 {\tcolor:" + color + ";\tfont-size: 14pt;}";
			result += "h3 {\tcolor:" + color + ";\tfont-size: 12pt;}";
			result += "a {\tcolor:" + color + ";\ttext-decoration: none;}";
			result += "img {\tborder: none;}";
			result += ".bordered {\tmargin-right: 5pt;\tmargin-top: 3pt;\tpadding: 2pt;\tborder: 1pt solid #E2E2E2;\tbackground-color: #FFFFFF;}";
			result += "</style></head><body>";
			result += text;
			result += "</body></html>";

			return result;
		}
	}
}
