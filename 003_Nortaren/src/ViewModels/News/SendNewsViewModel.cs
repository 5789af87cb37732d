/*
 * Collects a message, an optional photo and the sender's name, and sends them either as a tweet or
 * to a news collection through a service client. The picture chooser plugin delivers the photo as
 * a stream, which PhotoTaken reads into Photo. RemovePhotoCommand clears Photo, and every Photo
 * change raises notifications for the camera button and the preview. Each Message edit
 * recalculates how much of the tweet length is left, and that value together with
 * LoadingViewIsVisible decides SendButtomEnabled. Init stores the target collection name and the
 * photo-feed flag, so it has to run before a collection send; SendCommand turns the loading state
 * on before the asynchronous call and SendCompleted turns it off.
 */
#region

using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Nortaren.Helpers;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.Mobile.Core.SAL;
using Cirrious.CrossCore;
using System.Threading;
using Cirrious.MvvmCross.ViewModels;
using System.IO;

#endregion

namespace Nortaren.ViewModels.News
{
    public class SendNewsViewModel : BasePageViewModel
    {
        private string collectionName;
        private string twitterSources;
        private string message;
        private bool sendViaTwitter;

        public SendNewsViewModel()
        {
            Photo = null;
        }

        /// <summary>
        /// The value is read from DataManager only on first use and cached after that; a null
        /// result is not cached, so it is queried again on each access while it stays null.
        /// </summary>
        private string TwitterSources { get { return twitterSources ?? (twitterSources = DataManager.GetItemValue<string>("Parameter", "TwitterSources", "Metadata")); } }

        /// <summary>
        /// Counts the sources plus one for the space that SendCommand puts before them, and gives 0
        /// when none are configured; for example, sources of 9 characters reserve 10.
        /// </summary>
        private int TwitterSourcesLength
        {
            get
            {
                if (TwitterSources == null)
                {
                    return default(int);
                }
                return TwitterSources.Length + 1;
            }
        }

        private int TwitterMessageLength
        {
            // The 140-character tweet budget minus the room the sources take; with 10 reserved,
            // 130 characters are left for the message.
            get { return 140 - TwitterSourcesLength; }
        }

        public int TwitterMessageLengthLeft
        {
            // Goes negative once the message is longer than its budget: a budget of 130 and a
            // 135-character message give -5, which disables sending.
            get { return TwitterMessageLength - (Message != null ? Message.Length : 0); }
        }

        public string UserFirstName
        {
            // The value is read from and written to SettingManager on every access rather than
            // held here; UpdateData raises the change so the view reads it again.
            get { return SettingManager.GetSetting<string>("FirstName"); }
            set { SettingManager.SetSetting("FirstName", value); }
        }

        public bool SendViaTwitter
        {
            get { return sendViaTwitter; }
            set
            {
                if (sendViaTwitter == value)
                {
                    return;
                }

                sendViaTwitter = value;
                // NotSendViaTwitter is derived from this flag, so it has to be announced along
                // with it.
                RaisePropertyChanged(() => NotSendViaTwitter);
                RaisePropertyChanged(() => SendViaTwitter);
            }
        }

        public bool NotSendViaTwitter
        {
            get { return !SendViaTwitter; }
        }

        public string UserLastName
        {
            get { return SettingManager.GetSetting<string>("LastName"); }
            set { SettingManager.SetSetting("LastName", value); }
        }

        public string Message
        {
            get { return message; }
            set
            {
                if (message == value)
                {
                    return;
                }

                message = value;
                // Both of these depend on the message length, so each edit announces them.
                RaisePropertyChanged(() => TwitterMessageLengthLeft);
                RaisePropertyChanged(() => SendButtomEnabled);
            }
        }


        /// <summary>
        /// Holds the bytes read in PhotoTaken, or null when there is no picture;
        /// CameraButtonEnabled and PhotoPreviewVisible are derived from it.
        /// </summary>
        public byte[] Photo { get; private set; }

        public bool CameraButtonEnabled { get { return Photo == null; } }

        /// <summary>
        /// True while a collection send is in flight, which keeps SendButtomEnabled false and so
        /// stops a second send.
        /// </summary>
        public bool LoadingViewIsVisible { get; private set; }

        public bool PhotoPreviewVisible { get { return Photo != null; } }

        public string CommentHint
        {
            get { return (IsPhotoFeed) ? LocalizationStrings.SendNewsViewModelPhotoName : LocalizationStrings.SendNewsViewModelMessage; }
        }

        public bool IsPhotoFeed { get; set; }

        public bool SendButtomEnabled
        {
            get { return !LoadingViewIsVisible && TwitterMessageLengthLeft >= 0; }
        }

        public ICommand ChoosePicture
        {
            get
            {
                // The getter builds a new command each time it is read.
                return new MvxCommand(() =>
                {
                    IMvxCombinedPictureChooserTask service;
                    PluginLoader.Instance.EnsureLoaded();
                    // When a combined chooser is registered it is preferred; otherwise the plain
                    // chooser, which only picks from the library, is used.
                    bool useCombinedPictureChooser = Mvx.TryResolve(out service);

                    if (useCombinedPictureChooser)
                    {
                        // 1024 and 92 are the chooser's maximum pixel dimension and percent
                        // quality. The cancel callback is empty, so Photo keeps its earlier value.
                        service.ChooseOrTakePicture(1024, 92, stream => PhotoTaken(stream), () => { });
                    }
                    else
                    {
                        Cirrious.CrossCore.Mvx.Resolve<IMvxPictureChooserTask>()
                              .ChoosePictureFromLibrary(1024, 92, stream => PhotoTaken(stream), () => { });
                    }
                });
            }
        }

        public ICommand TakePhoto
        {
            get
            {
                return new MvxCommand(() =>
                {
                    PluginLoader.Instance.EnsureLoaded();
                    Cirrious.CrossCore.Mvx.Resolve<IMvxPictureChooserTask>()
                          .TakePicture(1024, 92, stream => PhotoTaken(stream), () => { });
                });
            }
        }

        public ICommand CancelCommand
        {
            get { return new MvxCommand(() => Close(this)); }
        }

        public ICommand ChangeSendMethod
        {
            get { return new MvxCommand(() => SendViaTwitter = !SendViaTwitter); }
        }

        public ICommand SendCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The command can still be run when the button is disabled, so the same
                    // condition is checked again here.
                    if (!SendButtomEnabled) return;

                    if (SendViaTwitter)
                    {
                        // The sources are appended after a space only when they are set: "Hi" with
                        // sources "#tag" gives "Hi #tag".
                        string text = Message + ((!string.IsNullOrEmpty(TwitterSources)) ? (" " + TwitterSources) : "");
                        
                        // The Twitter path skips the name and message checks and never sets the
                        // loading state. Its completion action waits 600 ms on a pool thread, then
                        // shows the thanks message and closes the page.
                        System.Action action = () =>
                        {
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                Thread.Sleep(600);
                                 
                                ReportError("", LocalizationStrings.TwitterThanksMessage);
                                Close(this);
                            });
                            
                        };

                        // The completion action is passed to the poster along with the text and
                        // the photo.
                        Nortaren.Mobile.Droid.Plugins.TwitterPoster.Tweet(text, Photo, action); 
                        return;
                    }

                    // The checks run in this order and stop at the first failure, each reporting
                    // the matching localized prompt.
                    if (string.IsNullOrWhiteSpace(UserFirstName))
                    {
                        ReportError(LocalizationStrings.SendNewsViewModelUserFirstName);
                        return;
                    }

                    if (!IsPhotoFeed && string.IsNullOrWhiteSpace(Message))
                    {
                        ReportError(LocalizationStrings.SendNewsViewModelMessage);
                        return;
                    }

                    // A photo feed accepts a photo or a message, and fails only when both are
                    // missing.
                    if (IsPhotoFeed && Photo == null && string.IsNullOrWhiteSpace(Message))
                    {
                        ReportError(LocalizationStrings.SendNewsViewModelPhoto);
                        return;
                    }

                    // The loading state is set before the call, so SendButtomEnabled turns false
                    // right away.
                    LoadingViewIsVisible = true;
                    RaisePropertyChanged(() => LoadingViewIsVisible);
                    RaisePropertyChanged(() => SendButtomEnabled);

                    // Each send creates a new client, and its completion is handled by
                    // SendCompleted.
                    var serviceClient = new ServiceClient();
                    serviceClient.OperationCompleted += SendCompleted;
                    
                    // Paired with the RemoveInternetActivity call at the start of SendCompleted.
                    AddInternetActivity();
                    
                    // The sender name is sent as "First Last", and a null message is sent as an
                    // empty string.
                    serviceClient.SendNewsMessageAsync(string.Format("{0} {1}", UserFirstName, UserLastName),
                        Message ?? "", collectionName, Photo);
                });
            }
        }

        public ICommand RemovePhotoCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Photo = null;
                    RaisePropertyChanged(() => Photo);
                    RaisePropertyChanged(() => CameraButtonEnabled);
                    RaisePropertyChanged(() => PhotoPreviewVisible);
                });
            }
        }

        /// <summary>
        /// Receives the navigation parameters: the target collection name and whether the page is
        /// for a photo feed.
        /// </summary>
        public void Init(string collectionName, bool isPhotoFeed = false)
        {
            this.collectionName = collectionName;
            IsPhotoFeed = isPhotoFeed;
        }

        public override void UpdateData()
        {
            RaisePropertyChanged(() => UserFirstName);
            RaisePropertyChanged(() => UserLastName);
        }

        private void SendCompleted(object sender, ServiceOperationCompletedEventArgs e)
        {
            RemoveInternetActivity();
            LoadingViewIsVisible = false;
            RaisePropertyChanged(() => LoadingViewIsVisible);
            RaisePropertyChanged(() => SendButtomEnabled);

            // Success needs both a successful operation and a result dictionary whose "Posted"
            // entry is true; any other outcome is reported as an error.
            if (e.Success && (bool)((Dictionary<string, object>)e.Result)["Posted"])
            {
                ShowMessage(LocalizationStrings.SendNewsViewModelShowMessage);
                Close(this);
            }
            else
            {
                // On failure the page stays open and keeps the message and photo, so the user can
                // try again.
                ReportError(LocalizationStrings.SendNewsViewModelReportError);

                LoadingViewIsVisible = false;
                RaisePropertyChanged(() => LoadingViewIsVisible);
                RaisePropertyChanged(() => SendButtomEnabled);
            }
        }

        private void PhotoTaken(Stream stream)
        {
            var bytes = new byte[stream.Length];
            int offset = 0, read;
            // Read may return fewer bytes than requested, so reading repeats until the buffer is
            // full or the stream returns 0. The buffer is sized from stream.Length, so the stream
            // must report its length.
            while (offset < bytes.Length && (read = stream.Read(bytes, offset, bytes.Length - offset)) > 0)
            {
                offset += read;
            }

            Photo = bytes;
            RaisePropertyChanged(() => Photo);
            RaisePropertyChanged(() => CameraButtonEnabled);
            RaisePropertyChanged(() => PhotoPreviewVisible);
        }
    }
}
