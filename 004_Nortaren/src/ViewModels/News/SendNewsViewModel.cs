/*
 * Collects a name, a message and an optional photo from the user and sends them to the server as a
 * news submission. The first and last names are stored through SettingManager, so they carry over
 * between visits. ChoosePicture and TakePhoto fill Photo through PhotoTaken. SendCommand validates
 * the input, shows the loading state and starts an asynchronous send. SendCompleted clears the
 * loading state and either closes the page or reports an error.
 */
namespace Nortaren.ViewModels.News
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Input;
    using Cirrious.MvvmCross.Commands;
    using Cirrious.MvvmCross.ExtensionMethods;
    using Cirrious.MvvmCross.Plugins.PictureChooser;
    using Nortaren.Mobile.Core.BL.Managers;
    using Nortaren.Mobile.Core.SAL;

    public class SendNewsViewModel : BasePageViewModel
    {
        public SendNewsViewModel()
        {
            this.Photo = null;
        }

        public string UserFirstName
        {
            get
            {
                // The value is read from settings on every get, so UpdateData raises a change for
                // both name fields to refresh the view.
                return SettingManager.GetSetting<string>("UserFirstName");
            }

            set
            {
                SettingManager.SetSetting("UserFirstName", value);
            }
        }

        public string UserLastName
        {
            get
            {
                return SettingManager.GetSetting<string>("UserLastName");
            }

            set
            {
                SettingManager.SetSetting("UserLastName", value);
            }
        }

        public string Message { get; set; }

        public byte[] Photo
        {
            get;
            // Photo is set only by PhotoTaken and RemovePhotoCommand, and each of them raises
            // CameraButtonEnabled and PhotoPreviewVisible along with it. Those two flags are
            // always opposite.
            private set;
        }

        public Boolean CameraButtonEnabled
        {
            get { return this.Photo == null; }
        }

        public bool LoadingViewIsVisible
        {
            get;
            private set;
        }

        public bool PhotoPreviewVisible
        {
            get { return !(this.Photo == null); }
        }

        public bool SendButtomEnabled
        {
            // This is false while a send is in flight, and SendCommand checks it, so taps during a
            // send do nothing.
            get { return !this.LoadingViewIsVisible; }
        }

        public ICommand ChoosePicture
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    // The picture chooser plugin must be loaded before GetService can resolve
                    // IMvxPictureChooserTask.
                    PluginLoader.Instance.EnsureLoaded();
                    // 1024 and 92 are passed as the chooser's size and quality arguments. The
                    // empty cancel callback leaves any current Photo unchanged.
                    this.GetService<IMvxPictureChooserTask>().ChoosePictureFromLibrary(1024, 92, stream => PhotoTaken(stream), () => { });
                });
            }
        }

        public ICommand TakePhoto
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    PluginLoader.Instance.EnsureLoaded();
                    this.GetService<IMvxPictureChooserTask>().TakePicture(1024, 92, stream => PhotoTaken(stream), () => { });
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    RequestClose(this);
                });
            }
        }

        public ICommand SendCommand
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    if (this.SendButtomEnabled)
                    {
                        // Only the first name and the message are required. An empty last name
                        // leaves a trailing space in the combined name, for example "First ".
                        if (string.IsNullOrWhiteSpace(this.UserFirstName))
                        {
                            ReportError(LocalizationStrings.SendNewsViewModelUserFirstName);
                            return;
                        }

                        if (string.IsNullOrWhiteSpace(this.Message))
                        {
                            ReportError(LocalizationStrings.SendNewsViewModelMessage);
                            return;
                        }

                        this.LoadingViewIsVisible = true;
                        RaisePropertyChanged(() => this.LoadingViewIsVisible);
                        RaisePropertyChanged(() => this.SendButtomEnabled);
                        var serviceClient = new ServiceClient();
                        // Each send uses a new ServiceClient, so the SendCompleted handler is
                        // attached to that single request only.
                        serviceClient.OperationCompleted += SendCompleted;
                        // Paired with RemoveInternetActivity at the start of SendCompleted.
                        AddInternetActivity();
                        // Photo may be null, in which case the submission is sent without an
                        // image.
                        serviceClient.SendNewsMessageAsync(string.Format("{0} {1}", this.UserFirstName, this.UserLastName), this.Message, Photo);
                    }
                });
            }
        }

        public ICommand RemovePhotoCommand
        {
            get
            {
                return new MvxRelayCommand(() =>
                {
                    this.Photo = null;
                    RaisePropertyChanged(() => this.Photo);
                    RaisePropertyChanged(() => this.CameraButtonEnabled);
                    RaisePropertyChanged(() => this.PhotoPreviewVisible);
                });
            }
        }

        public override void UpdateData()
        {
            RaisePropertyChanged(() => this.UserFirstName);
            RaisePropertyChanged(() => this.UserLastName);
        }

        private void SendCompleted(object sender, ServiceOperationCompletedEventArgs e)
        {
            RemoveInternetActivity();
            this.LoadingViewIsVisible = false;
            RaisePropertyChanged(() => this.LoadingViewIsVisible);
            RaisePropertyChanged(() => this.SendButtomEnabled);
            // Success needs both a successful operation and a true "Posted" entry in the result
            // dictionary. Otherwise the page stays open with the loading state cleared, so the
            // user can send again.
            if (e.Success && (Boolean)((Dictionary<string, object>) e.Result)["Posted"])
            {
                ShowMessage(LocalizationStrings.SendNewsViewModelShowMessage);
                RequestClose(this);
            }
            else
            {
                ReportError(LocalizationStrings.SendNewsViewModelReportError);
                this.LoadingViewIsVisible = false;
                RaisePropertyChanged(() => this.LoadingViewIsVisible);
                RaisePropertyChanged(() => this.SendButtomEnabled);
            }
        }

        private void PhotoTaken(Stream stream)
        {
            // The buffer is sized from stream.Length, so the stream must report its length.
            var bytes = new byte[stream.Length];
            int offset = 0, read;
            // Read may return fewer bytes than requested, so the loop keeps reading until the
            // buffer is full or Read returns 0. For example, a 5000-byte stream might arrive as
            // 4096 bytes and then 904.
            while (offset < bytes.Length && (read = stream.Read(bytes, offset, bytes.Length - offset)) > 0)
            {
                offset += read;
            }

            this.Photo = bytes;
            RaisePropertyChanged(() => this.Photo);
            RaisePropertyChanged(() => this.CameraButtonEnabled);
            RaisePropertyChanged(() => this.PhotoPreviewVisible);
        }
    }
}
