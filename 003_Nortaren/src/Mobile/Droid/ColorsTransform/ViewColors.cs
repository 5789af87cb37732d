/*
 * Supplies fixed gray and white colors, the conference accent color read from stored metadata, and
 * ColorStateLists that switch text color while a view is pressed. Each property builds a new value
 * on every read, so a changed accent color shows up the next time a property is read.
 */
using System;
using Android.Content.Res;
using Java.Lang;
using Android.Runtime;
using Android.Graphics;
using Nortaren.Mobile.Core.DAL;
using System.Linq;

namespace Nortaren.Mobile.Droid.ColorsTransform
{
	public static class ViewColors
	{
		#region Colors

		public static Color ConferenceAccentColor
		{
			get 
			{ 
				string color;
				var accentColor = DataManager.GetItemsWhere("Parameter", "AccentColor", "Metadata");
				// Here an empty result is detected with FirstOrDefault; a missing value falls back
				// to ApplicationConstants.DefaultAccentColor, and a missing '#' is added.
				if (accentColor != null && accentColor.FirstOrDefault() != null )
				{
					color = accentColor.FirstOrDefault().Fields["Value"].Value.ToString();
				}
				else
				{
					color = ApplicationConstants.DefaultAccentColor;
                }

				if (color[0] != '#')
				{
					color = "#" + color;
				}
				return Color.ParseColor(color);
			}
		}
		public static Color White
		{
			get { return  Color.ParseColor("#FFFFFF"); }
		}
		public static Color DarkWhite
		{
			get { return Color.ParseColor("#F7F7F7"); }
		}
		public static Color DarkGrayTextColor
		{
			get { return Color.ParseColor("#2C2C2C"); }
		}
		public static Color LightGrayTextColor
		{
			get { return Color.ParseColor("#AAAAAA"); }
		}
		public static Color GrayTextColor
		{
			get { return Color.ParseColor("#666666"); }
		}
		public static ColorStateList ConferenceOrWhiteSelectorTextColor
		{
			get { 
				// Android picks the first state set that matches, and the empty set matches
				// everything, so it must stay last as the not-pressed fallback. Here pressed text
				// is white and normal text takes the accent color.
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed },
					new int[] { }
				};

				// The Color values convert implicitly to the int ARGB values that ColorStateList
				// expects, in the same order as the states.
				return new ColorStateList(states, new int[] { White, ConferenceAccentColor });
			}
		}
		public static ColorStateList GrayOrWhiteSelectorTextColor
		{
			get 
			{
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed },
					new int[] { }
				};

				return new ColorStateList(states, new int[] { White, GrayTextColor });
			}
		}
		public static ColorStateList GrayOrConferenceSelectorTextColor
		{
			get
			{
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed },
					new int[] { }
				};

				// Pressed text switches to the accent color; otherwise the text is gray.
				return new ColorStateList(states, new int[] { ConferenceAccentColor, GrayTextColor });
			}
		}
		public static ColorStateList DarkOrLightGraySelectorTextColor
		{
			get
			{
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed },
					new int[] { }
				};

				return new ColorStateList(states, new int[] { LightGrayTextColor, DarkGrayTextColor });
			}
		}
		public static ColorStateList SpinnerItemSelectedTextColor
		{
			get
			{
				// A single empty state set means the accent color is used in every state.
				int[][] states = new int[][] {
					new int[0],
				};

				return new ColorStateList(states, new int[] { ConferenceAccentColor });
			}
		}
		public static ColorStateList SpinnerItemDefaultTextColor
		{
			get
			{
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed },
					new int[] { }
				};

				return new ColorStateList(states, new int[] { ConferenceAccentColor, DarkGrayTextColor });
			}
		}
		public static ColorStateList SpinnerItemSelectedTextColorStandart
		{
			get
			{
				int[][] states = new int[][] {
					new int[0],
				};

				// Same states and colors as SpinnerItemSelectedTextColor.
				return new ColorStateList(states, new int[] { ConferenceAccentColor });
			}
		}
		public static ColorStateList SpinnerItemDefaultTextColorStandart
		{
			get
			{
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed },
					new int[] { }
				};

				return new ColorStateList(states, new int[] { ConferenceAccentColor, DarkGrayTextColor });
			}
		}
		#endregion
	}
}
