/*
 * Holds one tab's title, target view model type, navigation parameters and badge count. Count
 * changes raise IndicatorChanged unless the caller suppresses it.
 */
using System;
using System.Collections.Generic;

namespace Nortaren.ViewModels.Menu
{
	public class TabItem
	{
		private int indicatorValue;
		
		public event EventHandler IndicatorChanged;

		public string Title
		{
			get;
			set;
		}

		public Type ViewModelType
		{
			get;
			set;
		}

		public Dictionary<string, string> NavigatingParams
		{
			get;
			set;
		}

		public int IndicatorValue
		{
			get
			{
				return indicatorValue;
			}

			set
			{
				UpdateIndicatorValue(value);
			}
		}

		/// <summary>
		/// Returns whether the value changed. An equal value leaves state alone and raises nothing.
		/// </summary>
		public bool UpdateIndicatorValue(int value, bool raiseChangeEvent = true)
		{
			if(indicatorValue != value)
			{
				indicatorValue = value;

				if(raiseChangeEvent && IndicatorChanged != null)
					IndicatorChanged(this, EventArgs.Empty);

				return true;
			}

			return false;
		}
	}
}
