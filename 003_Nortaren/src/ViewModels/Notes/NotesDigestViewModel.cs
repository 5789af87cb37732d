/*
 * Prepares notes for sending by email. Init receives HTML and plain text, trims the HTML so it
 * starts at the first note header, turns newlines into line breaks and inlines styles, coloring
 * headers with the accent color read from metadata. The send command opens an email composer with
 * that HTML as the body and a subject built from the notes title and the current conference's
 * title.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Email;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Notes
{
    [NortarenMenuIgnore]
    public class NotesDigestViewModel : BasePageViewModel
    {
        public string Title
        {
            get
            {
                return LocalizationStrings.NotesListPageViewModelStaticTitle;
            }
        }

        public string PlainText
        {
            get;
            set;
        }

        /// <summary>
        /// Reads HtmlText, so Init must run first; the final true sends the body as HTML, and any
        /// failure is shown as a message rather than thrown.
        /// </summary>
        public ICommand SendToEmailCommand
        {
            get { return new MvxCommand(() =>
                {
                    try
                    {
                        var text = HtmlText;
                        Mvx.Resolve<IMvxComposeEmailTask>().ComposeEmail(
                            string.Empty, string.Empty,
                            string.Format("{0} - {1}", LocalizationStrings.NotesListPageViewModelStaticTitle, EntitiesManager.CurrentConference.Title), text, true);
                    }
                    catch(Exception ex)
                    {
                        ShowMessage(LocalizationStrings.EmailError);
                    }
                }); }
        }

        public string HtmlText
        {
            get;
            private set;
        }

        public void Init(string htmlText, string plainText)
        {
            PlainText = plainText;
            // Text before the first header is cut; at index 0 nothing needs cutting, and when no
            // header is found (-1) the text is kept whole.
            var idxOfFirstHeader = htmlText.IndexOf("<h2 class=\"NoteHeader\">");
            if(idxOfFirstHeader > 0)
            {
                htmlText = htmlText.Remove(0, idxOfFirstHeader);
            }
            htmlText = htmlText.Replace("\n", "<br/>");
            var accentColor = DataManager.GetItemValue<string>("Parameter", "AccentColor", "Metadata");
            // Normalizes the color to start with '#', e.g. "336699" becomes "#336699".
            if(accentColor[0] != '#')
            {
                accentColor = string.Format("#{0}", accentColor);
            }
            // A nine-character value such as "#FF336699" keeps only its last six hex digits,
            // giving "#336699".
            if(accentColor.Length == 9)
            {
                accentColor = string.Format("{0}{1}", '#', accentColor.Substring(3, 6));
            }
            // Only tags written exactly with double-quoted class attributes are matched; each
            // becomes a single-quoted tag carrying inline styles.
            HtmlText = htmlText.Replace(@"<h2 class=""NoteHeader"">",
                                        string.Format(@"<h2 class='NoteHeader' style='margin: 0 0 2pt 0; color: {0}; font-family: HelveticaNeue, Helvetica Neue, Roboto; font-size:21;'>", accentColor))
                                .Replace(@"<p class=""NoteDate"">","<p class='NoteDate' style='margin: 0 0 6pt 0; color: #2c2c2c; font-family: HelveticaNeue, Helvetica Neue, Roboto; font-size: 10pt;'>")
                                .Replace(@"<p class=""NoteText"">","<p class='NoteText' style='color: #2c2c2c; font-family: HelveticaNeue, Helvetica Neue, Roboto; font-size: 10pt;'>");
            // Notifies the bound view, since the private auto-property setter raises no change
            // itself.
            this.RaisePropertyChanged(() => HtmlText);

        }
    }
}
