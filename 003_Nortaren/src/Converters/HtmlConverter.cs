/*
 * Wraps an HTML fragment in a complete page. The head holds the charset, the viewport, optional
 * vector-map scripts, and the built-in styles followed by custom CSS from metadata; the fragment
 * goes into the body. The styles use an [AccentColor] placeholder, which is replaced at the end by
 * a normalized color taken from metadata or from a default.
 */
using System;
using System.Linq;
using System.Text;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.Converters
{
	public static class HtmlConverter
	{
		public static string BuildHtml(string htmlElements, int contentWidth = 0, bool isVectorMap = false)
		{
			var html = new StringBuilder();

			html.Append("<!DOCTYPE html><html><head><title></title>");
            html.Append("<meta content=\"text/html;charset=utf-8\" http-equiv=\"content-type\">");

			// A positive width fixes both the viewport and the body width in pixels; zero or less
			// disables user zoom instead.
			if (contentWidth > 0)
			{
				html.AppendFormat("<meta content=\"width={0}\" name=\"viewport\">", contentWidth);
			}
			else
			{
				html.Append("<meta content=\"minimum-scale=1.0, maximum-scale=1.0, user-scalable=no\" name=\"viewport\" />");
			}

			if (isVectorMap)
			{
				html.Append("<link rel=\"stylesheet\" href=\"css/jquery.mobile-1.0.min.css\" />");
				html.Append("<script src=\"scripts/jquery-1.9.1.js\"></script>");
				html.Append("<script src=\"scripts/jquery.mobile-1.4.3.min.js\"></script>");
				html.Append("<script src=\"scripts/VectorMapViewModel.js\"></script>");
				// Tapping an area shows its details panel and pins it, and a scroll start on
				// divContainer hides an open panel. divContainer is written into the body only in
				// vector-map mode.
				html.Append(
					"<script type=\"text/javascript\">var viewModel = new VectorMapViewModel();function areaTap(e){var areaId = e.target.id;viewModel.showDetailsPanel(areaId);viewModel.addPinToArea(areaId);e.stopPropagation();}function documentTap(e) {if (viewModel.isDetailsPanelShown() == true){viewModel.hideDetailsPanel();}}$(document).ready(function() {$(\"area\").on(\"tap\", areaTap);$(\"#divContainer\").on(\"scrollstart\", documentTap);});</script>");
			}

			html.Append("<style type=\"text/css\">");
			html.Append("a { color: [AccentColor]; text-decoration: none;}");
			html.Append("img { border: none;}");
			html.Append(
				".Note { margin: 0 0 20pt 0; } .NoteHeader { margin: 0 0 2pt 0; } .NoteDate { margin: 0 0 6pt 0; color: #666666; font-size: 10pt;} .NoteText { margin: 0; }");
			html.Append(
				".bordered { margin-right: 5pt; margin-top: 3pt; padding: 2pt; border: 1pt solid #E2E2E2; background-color: #FFFFFF;}");
			html.Append(
				"body {background-color: white; font-family: Helvetica Neue, 'Roboto', Arial, Helvetica, sans-serif; color: #666666; font-size: 10pt;}");
			html.Append("h1 { color: [AccentColor]; font-size: 14pt;}");
			html.Append("h2 { color: [AccentColor]; font-size: 12pt;}");
			html.Append("h3 { color: [AccentColor]; font-size: 10pt;}");

            // Custom CSS comes after the built-in rules, so under the cascade it overrides them at
            // equal specificity; it may also use [AccentColor].
            var css = DataManager.GetItemsWhere("Parameter", "CSS", @"Metadata").FirstOrDefault();
            if (css != null)
            {
                html.Append(css.Fields["Value"].Value);
            }

			html.Append("</style></head>");

			if (contentWidth > 0)
			{
				html.AppendFormat("<body style=\"width: {0}px;\">", contentWidth);
			}
			else
			{
				html.Append("<body>");
			}

			if (isVectorMap)
			{
				// Opens divContainer and adds a hidden pin image that the map script uses as a
				// template.
				html.Append(
					"<div id=\"divContainer\"><div id=\"divPinContainer\" style=\"position:relative\"><img id=\"imgPinTemplate\" src=\"graphics/pin.png\" style=\"position:absolute; left:100px; top: 100px; display: none;\" /></div>");
			}

			html.Append(htmlElements);
			html.Append("</body></html>");

            var accentColor = DataManager.GetItemValue<string>("Parameter", "AccentColor", @"Metadata") ?? ApplicationConstants.DefaultAccentColor;

            // Normalizes the color to "#RRGGBB". A missing '#' is added first, and a
            // nine-character "#AARRGGBB" loses its alpha, so "FF336699" becomes "#FF336699" and
            // then "#336699".
            if (accentColor[0] != '#')
            {
                accentColor = '#' + accentColor;
            }

            if (accentColor.Length == 9)
            {
                accentColor = '#' + accentColor.Substring(3, 6);
            }

            // The replacement runs over the whole page, so placeholders in the fragment and in the
            // custom CSS are filled too.
            html.Replace("[AccentColor]", accentColor);

			return html.ToString();
		}
	}
}
