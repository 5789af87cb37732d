/*
 * Represents one file or link entry parsed from a text line made of an address, a space and a
 * display name, and opens that entry when tapped. Setting SourceString splits the line into Url
 * and Name and derives Type from Url. TapCommand checks authentication and hyperlink access, then
 * dials, composes an email or opens a browser according to Type. ChangeLoadingState lets the owner
 * show progress around the access check, and IsDeleting combines a flag with the presence of
 * DeleteCommand.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Email;
using Cirrious.MvvmCross.Plugins.PhoneCall;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;
using Nortaren.Link;
using Nortaren.Mobile.Core.BL.Managers;

namespace Nortaren.ViewModels.Files
{
    public class FileListItemViewModel : BaseViewModel
    {
	    #region Fields

	    /// <summary>
	    /// This optional callback is called with true before the access check and with false when
	    /// the result arrives; when it is null, no progress is reported.
	    /// </summary>
	    public Action<bool> ChangeLoadingState;
		private double fileSize;
	    private string sourceString;

        private bool isDeleting;
        private ICommand deleteCommand;

	    #endregion

        #region Constructors

        public FileListItemViewModel()
        {
        }

        public FileListItemViewModel(String source)
        {
            SourceString = source;
        }

        #endregion

        #region Properties

		public string LoadingState
		{
			get;
			set;
		}

		public double FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                if (!fileSize.Equals(value))
                {
                    fileSize = value;
                    this.RaisePropertyChanged(() => this.FileSize);
                    this.RaisePropertyChanged(() => this.FileSizeString);
                }
            }
        }

		public String FileSizeString
		{
            get
            {
                // Zero gives null. Any other value shows up to two decimals in the current culture
                // followed by a literal unit suffix, so 1.234 becomes 1.23 and 2 becomes 2.
                return FileSize.Equals(0) ? null : FileSize.ToString("0.## Мб");
            }
		}

        public bool IsDeleting
        {
            get
            {
                // This is true only while the flag is set and a DeleteCommand exists, which is why
                // the DeleteCommand setter also raises IsDeleting.
                return isDeleting && DeleteCommand != null;
            }
            set
            {
                if (isDeleting != value)
                {
                    isDeleting = value;
                    this.RaisePropertyChanged(() => this.IsDeleting);
                }
            }
        }

		public ICommand DeleteCommand
		{
			get
			{
				return deleteCommand;
			}
			set
			{
				deleteCommand = value;
				this.RaisePropertyChanged(() => this.DeleteCommand);
				this.RaisePropertyChanged(() => this.IsDeleting);
			}
		}

        public string SourceString
        {
            get
            {
                return sourceString;
            }
            set
            {
                // Parsing runs only when SetProperty reports a changed value.
                if (this.SetProperty(ref sourceString, value, () => this.SourceString))
                {
                    // Null or empty text resets Name, Type and Url before throwing, so no parts
                    // from the previous line remain.
                    if (String.IsNullOrEmpty(value))
                    {
                        this.Name = null;
                        this.Type = LinkType.FileOther;
                        this.Url = null;

                        throw new ArgumentNullException("value", "Incorrect file string format.");
                    }

                    try
                    {
                        // The text splits at the first space: "X Y Z" gives Url "X" and Name "Y
                        // Z". With no space, IndexOf returns -1 and Substring throws. The catch
                        // then sets Type to FileOther and rethrows as ArgumentException with the
                        // original exception inside.
                        var spaceIndex = value.IndexOf(' ');
                        this.Url = value.Substring(0, spaceIndex);
                        this.Name = value.Substring(spaceIndex + 1);
                        this.Type = LinkTypeExtensions.Parse(this.Url);
                    }
                    catch (Exception ex)
                    {
                        this.Type = LinkType.FileOther;
                        throw new ArgumentException("Incorrect file string format.", ex);
                    }
                }
            }
        }

        public string Name { get; set; }

        public string Url { get; set; }

        public LinkType Type { get; set; }

        #endregion

		#region Commands

		public MvxCommand TapCommand
		{
			get
			{
				// A new command is built on each read.
				return new MvxCommand(() =>
					{
				        // Unauthenticated users are sent to the authentication page, and neither
				        // the loading state nor the access check follows.
				        if (AuthenticationManager.CheckIfAuthenticationIsEnabled() && AuthenticationManager.IsUserAuthenticated == false)
                        {
                            this.ShowViewModel<AuthenticationViewModel>(new { isNavigatedFromSettingPage = true });
				            return;
                        }

				        if (ChangeLoadingState != null)
				        {
                            ChangeLoadingState(true);
				        }

				        Mvx.Resolve<IAccessManager>()
                            .CheckAccessAsync(AccessAreas.Hyperlinks, (hasAccess, isCanceled) =>
                            {
								// The loading state is cleared before any branch runs, including
								// the denied one.
								if (ChangeLoadingState != null)
								{
									ChangeLoadingState(false);
								}

								if (!hasAccess)
									{
										this.ReportError(LocalizationStrings.AccessManagerFilesAccessError);
										return;
									}
									
								switch (this.Type)
								{
									case LinkType.Phone:
										// Each plugin is loaded before its task is resolved. The
										// number dialed is Url without its "callto:" prefix, and
										// Name is passed along with it.
										Cirrious.MvvmCross.Plugins.PhoneCall.PluginLoader.Instance.EnsureLoaded();
										Mvx.Resolve<IMvxPhoneCallTask>().MakePhoneCall(this.Name, Url.Replace("callto:", ""));
										break;
									case LinkType.Email:
										Cirrious.MvvmCross.Plugins.Email.PluginLoader.Instance.EnsureLoaded();
										try
										{
											// The recipient is Url without "mailto:". Any
											// exception from composing is shown as a message
											// instead of propagating.
											Mvx.Resolve<IMvxComposeEmailTask>().ComposeEmail(this.Url.Replace("mailto:", ""), null, "", 
												string.Format(LocalizationStrings.FileListItemViewModelSendText, LocalizationStrings.ApplicationTitle), false);
										}
										catch (Exception)
										{
											this.ShowMessage(LocalizationStrings.EmailError);
										}
										break;
									default:
										Cirrious.MvvmCross.Plugins.WebBrowser.PluginLoader.Instance.EnsureLoaded();
										var browserTask = Mvx.Resolve<IMvxWebBrowserTask>();
										// Every other type, including FileOther, opens Url in the
										// browser after characters not allowed in a URI are
										// escaped.
										browserTask.ShowWebPage(Uri.EscapeUriString(this.Url));
										break;
								}
							});
					}
				);
			}
		}

		#endregion
	}
}
