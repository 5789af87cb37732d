// Stand-in of ZXing.Net.Mobile: Scan() waits for the host to hand a scanned code (Deliver) or to cancel, as the scanner screen would.
using System;
using System.Threading.Tasks;
using Android.Content;

namespace ZXing
{
	public enum BarcodeFormat { AZTEC = 1, CODE_128 = 16, EAN_13 = 128, QR_CODE = 2048, All_1D = 61918 }

	public class Result
	{
		public Result(string text, BarcodeFormat format) { Text = text; BarcodeFormat = format; Timestamp = DateTime.Now.Ticks; }
		public string Text { get; private set; }
		public BarcodeFormat BarcodeFormat { get; private set; }
		public long Timestamp { get; private set; }
		public override string ToString() { return Text; }
	}
}

namespace ZXing.Mobile
{
	public class MobileBarcodeScanningOptions
	{
		public static MobileBarcodeScanningOptions Default { get { return new MobileBarcodeScanningOptions(); } }
		public bool TryHarder { get; set; }
		public bool AutoRotate { get; set; }
	}

	public class MobileBarcodeScanner
	{
		static readonly object gate = new object();
		static TaskCompletionSource<Result> pending;

		public MobileBarcodeScanner() { }
		public MobileBarcodeScanner(Context context) { Context = context; }

		public Context Context { get; private set; }
		public string TopText { get; set; }
		public string BottomText { get; set; }
		public bool UseCustomOverlay { get; set; }
		public string CancelButtonText { get; set; }
		// True while a scan waits for the host.
		public static bool IsScanning { get { lock (gate) return pending != null; } }

		public Task<Result> Scan() { return Scan(MobileBarcodeScanningOptions.Default); }
		public Task<Result> Scan(MobileBarcodeScanningOptions options)
		{
			lock (gate)
			{
				if (pending != null) pending.TrySetResult(null);
				pending = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
				return pending.Task;
			}
		}
		public void Cancel() { Finish(null); }

		// The host's scan of a code; a scan that waits gets it as its result.
		public static bool Deliver(string text, BarcodeFormat format = BarcodeFormat.QR_CODE) { return Finish(new Result(text, format)); }
		static bool Finish(Result r)
		{
			TaskCompletionSource<Result> p;
			lock (gate) { p = pending; pending = null; }
			return p != null && p.TrySetResult(r);
		}
	}
}
