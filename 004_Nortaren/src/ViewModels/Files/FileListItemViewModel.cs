/*
 * Turns one "url name" line into a link item. The setter splits the line at its first space and
 * classifies the URL as phone, email, web site or a file kind. TapCommand then dials, composes an
 * email or opens the browser according to that kind. Parsing happens only when the new string
 * differs from the stored one.
 */
using System;
using System.Linq;
using Cirrious.MvvmCross.Commands;
using Cirrious.MvvmCross.Plugins.Email;
using Cirrious.MvvmCross.Plugins.PhoneCall;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Cirrious.MvvmCross.ExtensionMethods;

namespace Nortaren.ViewModels.Files
{
    public class FileListItemViewModel : BaseViewModel
    {
        private string sourceString;

        #region Costructors

        public FileListItemViewModel()
        {
        }

        public FileListItemViewModel(string source)
        {
            SourceString = source;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting null while nothing is stored is ignored, because it equals the current value. A
        /// line with no space, or a URL shorter than five characters, makes Substring throw, and
        /// the error is rethrown as ArgumentException. The finally block still stores the new
        /// string together with whatever parts were parsed, so Name or Url can be left null.
        /// </summary>
        public string SourceString
        {
            get { return sourceString; }
            set
            {
                if (value != sourceString)
                {
                    string name = null, url = null;
                    FileLinkType type = FileLinkType.FileOther;
                    try
                    {
                        int spliteIndex = value.IndexOf(' ');
                        url = value.Substring(0, spliteIndex);
                        name = value.Substring(spliteIndex + 1);

                        type = FileLinkType.FileOther;
                        if (url.StartsWith("callto:"))
                        {
                            type = FileLinkType.Phone;
                        }
                        else if (url.StartsWith("mailto:"))
                        {
                            type = FileLinkType.Email;
                        }
                        else
                        {
                            // Only the last five characters are checked, and later tests override
                            // earlier ones. For "x/a.docx" the tail is ".docx", which also
                            // contains ".doc", so the result is FileDocx. A URL ending in "/" is
                            // WebSite whatever came before.
                            string extention = url.Substring(url.Length - 5);
                            if (extention.Contains(".pdf"))
                                type = FileLinkType.FilePdf;
                            if (extention.Contains(".docx") || extention.Contains(".doc"))
                                type = FileLinkType.FileDocx;
                            if (extention.Contains(".xlsx") || extention.Contains(".xls"))
                                type = FileLinkType.FileXlsx;
                            if (extention.Contains(".pptx") || extention.Contains(".ppt") || extention.Contains(".ppsx") || extention.Contains(".pps"))
                                type = FileLinkType.FilePptx;
                            if (url.Last() == '/')
                                type = FileLinkType.WebSite;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException("Incorrect file string format", ex);
                    }
                    finally
                    {
                        sourceString = value;
                        Name = name;
                        Url = url;
                        Type = type;
                    }
                }
            }
        }

        public string Name { get; set; }

        public string Url { get; set; }

        public FileLinkType Type { get; set; }

        #endregion

        #region Commands

        /// <summary>
        /// A new command is built on each get. Phone and Email strip their scheme prefix before
        /// calling the plugin, which is loaded first. Every other kind, including all file types,
        /// opens in the web browser.
        /// </summary>
        public MvxRelayCommand TapCommand
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    switch (Type)
                    {
                        case FileLinkType.Phone:
                            Cirrious.MvvmCross.Plugins.PhoneCall.PluginLoader.Instance.EnsureLoaded();
                            this.GetService<IMvxPhoneCallTask>().MakePhoneCall(Name, Url.Replace("callto:", ""));
                            break;
                        case FileLinkType.Email:
                            Cirrious.MvvmCross.Plugins.Email.PluginLoader.Instance.EnsureLoaded();
                            // Composes to the bare address, passing the localized text formatted
                            // with the application title.
                            this.GetService<IMvxComposeEmailTask>().ComposeEmail(Url.Replace("mailto:", ""), null, "", string.Format(LocalizationStrings.FileListItemViewModelSendText, LocalizationStrings.ApplicationTitle), false);
                            break;
                        default:
                            Cirrious.MvvmCross.Plugins.WebBrowser.PluginLoader.Instance.EnsureLoaded();
                            IMvxWebBrowserTask webBrowserTask = this.GetService<IMvxWebBrowserTask>();
                            webBrowserTask.ShowWebPage(Url);
                            break;
                    }
                });
            }
        }
        #endregion
    }
}
