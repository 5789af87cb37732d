using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Nortaren.Mobile.Droid.Controls
{
	/// <summary>
	/// The menu button icon: three bars (Parameter 0) that turn into a back arrow (Parameter 1) while the
	/// drawer slides open; Flip mirrors the arrow once the drawer is fully open.
	/// </summary>
	public class DrawerArrowDrawable : Drawable
	{
		private readonly int size;
		private float parameter;

		public DrawerArrowDrawable(Resources resources)
		{
			size = (int)(24 * resources.DisplayMetrics.Density);
		}

		public Color StrokeColor { get; set; }

		public bool Flip { get; set; }

		public float Parameter
		{
			get { return parameter; }
			set { parameter = value < 0 ? 0 : value > 1 ? 1 : value; }
		}

		public override int IntrinsicWidth
		{
			get { return size; }
		}

		public override int IntrinsicHeight
		{
			get { return size; }
		}
	}
}
