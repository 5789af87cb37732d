/*
 * Tracks a pull gesture in OnTouchEvent and drives a four-state label through SetRefreshState.
 * Refresh runs RefreshCommand and leaves the state at Refreshing until IsRefreshing is set to
 * false from outside. The refresh row is a list header view, so click positions from the base list
 * are shifted by HeaderViewsCount before being raised again on the new ItemClick and ItemLongClick
 * events.
 */
using System;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.Localization;

namespace Nortaren.Mobile.Droid.Controls
{
	/// <summary>
	/// A list with a refresh row above its items. Tapping the row, or pulling the list down past the
	/// row's height and letting go, runs RefreshCommand; the row shows "Refreshing" while IsRefreshing.
	/// ItemClick and ItemLongClick report positions of the items, without the refresh row.
	/// </summary>
	public class PullToRefreshBinfableListView : ListView
	{
		private const int PullDistanceDp = 60;
		private readonly TextView refreshView;
		private RefreshStates refreshState;
		/// <summary>
		/// -1 means no pull is being tracked; otherwise this holds the Y of a Down that started
		/// with the list at its top.
		/// </summary>
		private float pullStartY = -1;

		public PullToRefreshBinfableListView(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			refreshView = new TextView(context);
			// The padding values are raw pixels, not dp.
			refreshView.SetPadding(0, 20, 0, 20);
			AddHeaderView(refreshView, null, true);
			SetRefreshState(RefreshStates.TapToRefresh);

			base.ItemClick += (sender, args) =>
			{
				// Positions below HeaderViewsCount are header rows. Tapping one refreshes only in
				// the idle tap state, not mid-pull or while refreshing.
				if (args.Position < HeaderViewsCount)
				{
					if (refreshState == RefreshStates.TapToRefresh)
						Refresh();
				}
				else if (ItemClick != null)
					ItemClick(this, new ItemClickEventArgs(args.Parent, args.View, args.Position - HeaderViewsCount, args.Id));
			};
			base.ItemLongClick += (sender, args) =>
			{
				if (args.Position >= HeaderViewsCount && ItemLongClick != null)
				{
					// Subtracting HeaderViewsCount makes position 0 the first item. Handled is
					// copied back below so a subscriber can consume the long press.
					var itemArgs = new ItemLongClickEventArgs(args.Handled, args.Parent, args.View, args.Position - HeaderViewsCount, args.Id);
					ItemLongClick(this, itemArgs);
					args.Handled = itemArgs.Handled;
				}
			};
		}

		public new event EventHandler<ItemClickEventArgs> ItemClick;

		public new event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		public ICommand RefreshCommand { get; set; }

		public bool IsRefreshing
		{
			get { return refreshState == RefreshStates.Refreshing; }
			set { SetRefreshState(value ? RefreshStates.Refreshing : RefreshStates.TapToRefresh); }
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			// While refreshing, touches pass straight to the list and leave the state alone.
			if (refreshState != RefreshStates.Refreshing)
			{
				// The threshold is 60 dp scaled by screen density; for example, at density 2 the
				// finger must move more than 120 pixels below its Down point.
				var pulled = pullStartY >= 0 && e.GetY() - pullStartY > PullDistanceDp * Resources.DisplayMetrics.Density;
				switch (e.Action)
				{
					case MotionEventActions.Down:
						// A pull is tracked only if the first row, the refresh row, is visible
						// when the finger goes down.
						pullStartY = FirstVisiblePosition == 0 ? e.GetY() : -1;
						break;
					case MotionEventActions.Move:
						if (pullStartY >= 0)
							SetRefreshState(pulled ? RefreshStates.ReleaseToRefresh : RefreshStates.PullToRefresh);
						break;
					case MotionEventActions.Up:
					case MotionEventActions.Cancel:
						pullStartY = -1;
						// Only an Up after passing the threshold refreshes. A Cancel, or an Up
						// after a short pull, resets to the tap label.
						if (refreshState == RefreshStates.ReleaseToRefresh && e.Action == MotionEventActions.Up)
							Refresh();
						else
							SetRefreshState(RefreshStates.TapToRefresh);
						break;
				}
			}
			return base.OnTouchEvent(e);
		}

		private void Refresh()
		{
			// Without an executable command, the label falls back to tap-to-refresh instead of
			// sticking at Refreshing.
			if (RefreshCommand == null || !RefreshCommand.CanExecute(null))
			{
				SetRefreshState(RefreshStates.TapToRefresh);
				return;
			}
			// The state is set before Execute, so a command that finishes synchronously and sets
			// IsRefreshing to false leaves the row at tap-to-refresh.
			SetRefreshState(RefreshStates.Refreshing);
			RefreshCommand.Execute(null);
		}

		private void SetRefreshState(RefreshStates state)
		{
			refreshState = state;
			var strings = ViewLocalizationStrings.Instance;
			switch (state)
			{
				case RefreshStates.PullToRefresh:
					refreshView.Text = strings.PullToRefreshBinfableListViewPullToRefreshPullLabelText;
					break;
				case RefreshStates.ReleaseToRefresh:
					refreshView.Text = strings.PullToRefreshBinfableListViewPullToRefreshReleaseLabelText;
					break;
				case RefreshStates.Refreshing:
					refreshView.Text = strings.PullToRefreshBinfableListViewPullToRefreshRefreshingLabelText;
					break;
				default:
					refreshView.Text = strings.PullToRefreshBinfableListViewPullToRefreshTapLabelText;
					break;
			}
		}
	}
}
