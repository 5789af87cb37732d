/*
 * Runs a ZXing scan, either on demand through ScanCommand or straight from Init, and opens the
 * result as an application URL. After the scan completes, a thread-pool work item waits 300 ms and
 * then passes the result to ApplicationUriHelper on the main thread.
 */
#region using

using System;
using System.Threading;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;
using Nortaren.ViewModels.Helpers;

#endregion

namespace Nortaren.ViewModels
{
    public class BarcodeScannerViewModel : BasePageViewModel
    {
        public IZXingScannerTask ScanningTask
        {
            // The task is resolved from the Mvx container on every access.
            get { return Mvx.Resolve<IZXingScannerTask>(); }
        }

        public ICommand ScanCommand
        {
            get { return new MvxCommand(Scan); }
        }

        public void Init(bool autoStartScan = false)
        {
            if (autoStartScan)
            {
                this.Scan();
            }
        }

        public async void Scan()
        {
            var result = await this.ScanningTask.Scan();
            ThreadPool.QueueUserWorkItem(o =>
            {
                Thread.Sleep(300);
                this.InvokeOnMainThread(() => ApplicationUriHelper.OpenApplicationUrl(result));
            });
        }
    }
}
