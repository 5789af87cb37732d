// Stand-in of the device (Mono.Android): Android.OS.Looper and Handler; the main looper is one UI thread that runs posted work in order.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public class Looper : Java.Lang.Object
	{
		static Looper main;
		static readonly object gate = new object();

		readonly Thread thread;
		readonly List<Message> queue = new List<Message>();
		long sequence;
		bool running;

		class Message { public long Due, Seq; public Action Work; public object Token; }

		Looper()
		{
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		/// <summary>
		/// The main looper is created on first use and runs on its own background thread, not on
		/// the process's main thread as on the device.
		/// </summary>
		public static Looper MainLooper { get { lock (gate) return main ?? (main = new Looper()); } }
		public bool IsCurrentThread { get { return Thread.CurrentThread == thread; } }

		static long Now { get { return System.Environment.TickCount64; } }

		internal void Enqueue(Action work, long delayMillis, object token = null)
		{
			lock (queue)
			{
				var m = new Message { Due = Now + Math.Max(0, delayMillis), Seq = sequence++, Work = work, Token = token };
				int i = queue.Count;
				while (i > 0 && (queue[i - 1].Due > m.Due)) i--;
				queue.Insert(i, m);
				Monitor.PulseAll(queue);
			}
		}

		internal void Remove(object token, Action work)
		{
			lock (queue) queue.RemoveAll(m => (token == null || m.Token == token) && (work == null || m.Work == work));
		}

		public void Post(Action work) { Enqueue(work, 0); }
		public void PostDelayed(Action work, long delayMillis) { Enqueue(work, delayMillis); }

		// Runs work on the UI thread and waits for it (used by the host and tests; runs at once when already on the UI thread).
		public void Invoke(Action work)
		{
			if (IsCurrentThread) { work(); return; }
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Enqueue(() => { try { work(); } catch (Exception e) { error = e; } finally { done.Set(); } }, 0);
				done.Wait();
			}
			if (error != null) throw new AggregateException(error);
		}

		// Waits until no work is running or due within the next includeDelayedMillis; false on timeout.
		public bool WaitIdle(int includeDelayedMillis = 0, int timeoutMillis = 30000)
		{
			if (IsCurrentThread) return true;
			var end = Now + timeoutMillis;
			lock (queue)
			{
				while (running || (queue.Count > 0 && queue[0].Due <= Now + includeDelayedMillis))
				{
					var left = end - Now;
					if (left <= 0) return false;
					Monitor.Wait(queue, (int)Math.Min(left, 50));
				}
			}
			return true;
		}

		sealed class Context : SynchronizationContext
		{
			readonly Looper looper;
			public Context(Looper looper) { this.looper = looper; }
			public override void Post(SendOrPostCallback d, object state) { looper.Enqueue(() => d(state), 0); }
			public override void Send(SendOrPostCallback d, object state) { looper.Invoke(() => d(state)); }
			public override SynchronizationContext CreateCopy() { return this; }
		}

		// Awaits on the UI thread resume on it, as with the device's main-thread synchronization context.
		void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new Context(this));
			while (true)
			{
				Message m;
				lock (queue)
				{
					running = false;
					Monitor.PulseAll(queue);
					while (queue.Count == 0 || queue[0].Due > Now)
						Monitor.Wait(queue, queue.Count == 0 ? 1000 : (int)Math.Max(1, Math.Min(1000, queue[0].Due - Now)));
					m = queue[0];
					queue.RemoveAt(0);
					running = true;
				}
				// An exception from posted work is reported and the loop goes on, while on the
				// device an uncaught one ends the app.
				try { m.Work(); Android.StandIn.Device.LayoutIfRequested(); }
				catch (Exception e) { Android.StandIn.Device.ReportError(e); }
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper looper;
		/// <summary>
		/// This always uses the main looper, unlike Android, where this constructor takes the
		/// calling thread's looper.
		/// </summary>
		public Handler() : this(Looper.MainLooper) { }
		public Handler(Looper looper) { this.looper = looper ?? Looper.MainLooper; }
		public Looper Looper { get { return looper; } }
		public bool Post(Action work) { looper.Enqueue(work, 0, this); return true; }
		public bool PostDelayed(Action work, long delayMillis) { looper.Enqueue(work, delayMillis, this); return true; }
		/// <summary>
		/// The token is ignored, so all of this handler's work is removed, unlike Android, which
		/// with a non-null token removes only work posted with that token.
		/// </summary>
		public void RemoveCallbacksAndMessages(Java.Lang.Object token) { looper.Remove(this, null); }
	}

	public static class Environment
	{
		public const string DirectoryDownloads = "Download";
		public static Java.IO.File ExternalStorageDirectory
		{
			get { var p = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile, System.Environment.SpecialFolderOption.DoNotVerify), "sdcard"); System.IO.Directory.CreateDirectory(p); return new Java.IO.File(p); }
		}
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) { var p = System.IO.Path.Combine(ExternalStorageDirectory.AbsolutePath, type); System.IO.Directory.CreateDirectory(p); return new Java.IO.File(p); }
	}
}

namespace Android.OS
{
	public static class SystemClock
	{
		static readonly System.Diagnostics.Stopwatch boot = System.Diagnostics.Stopwatch.StartNew();
		public static long ElapsedRealtime() { return boot.ElapsedMilliseconds; }
		public static long UptimeMillis() { return boot.ElapsedMilliseconds; }
		public static void Sleep(long ms) { System.Threading.Thread.Sleep((int)ms); }
	}
}
