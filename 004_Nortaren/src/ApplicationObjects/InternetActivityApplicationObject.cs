/*
 * Raises ActivityShown and ActivityHidden from two static counters shared by every instance. One
 * is a browser flag that is only ever 0 or 1; the other counts other internet activities.
 */
using System;
using Cirrious.MvvmCross.ViewModels;

namespace Nortaren.ApplicationObjects
{
	public class InternetActivityApplicationObject : MvxNavigatingObject, IInternetActivityService, IInternetActivityReporter
	{
		public event EventHandler ActivityShown = (s, e) => { };
		public event EventHandler ActivityHidden = (s, e) => { };
		private static Int32 browserActivitesCounter;
		private static Int32 internetActivitiesCounter;

		public void SetBrowserLoading()
		{
			browserActivitesCounter = 1;
			if (internetActivitiesCounter == 0)
				ActivityShown(this, EventArgs.Empty);
		}

		public void ClearBrowserLoading()
		{
			browserActivitesCounter = 0;
			if (internetActivitiesCounter == 0)
				ActivityHidden(this, EventArgs.Empty);
		}

		public void AddInternetActivity()
		{
			if (++internetActivitiesCounter == 1 && browserActivitesCounter == 0)
				ActivityShown(this, EventArgs.Empty);
		}

		public void RemoveInternetActivity()
		{
			// An unbalanced removal is clamped: the count is raised to 1 so the decrement stops at
			// 0 and never goes negative.
			if (internetActivitiesCounter <= 0)
				internetActivitiesCounter = 1;

			if (--internetActivitiesCounter == 0 && browserActivitesCounter == 0)
				ActivityHidden(this, EventArgs.Empty);
		}

		public void ResetInternetActivity()
		{
			internetActivitiesCounter = 0;
			ActivityHidden(this, EventArgs.Empty);
		}
	}
}
