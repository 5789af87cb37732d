/*
 * Maps a NoteType to its icon drawable from the current activity's resources; any other argument
 * type, null included, throws ArgumentException.
 */
namespace Nortaren.Mobile.Droid.Converters
{
	using Cirrious.CrossCore.Converters;
	using System;
	using System.Globalization;

	using Views;

	using Nortaren.Mobile.Droid.Localization;
	using Nortaren.ViewModels.Notes;

    public class NoteTypeDrawableConverterClass : IMvxValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			if (!(value is NoteType))
			{
				throw new ArgumentException("You can pass only NoteType to this converter");
			}

			// Each of the four handled types sets its own drawable, and a value outside them keeps
			// the id at 0.
			int resourceId = 0;

			switch ((NoteType)value)
			{
				case NoteType.Company:
					resourceId = Resource.Drawable.note_type_company;
					break;
				case NoteType.Event:
					resourceId = Resource.Drawable.note_type_event;
					break;
				case NoteType.Person:
					resourceId = Resource.Drawable.note_type_person;
					break;
				case NoteType.Note:
					resourceId = Resource.Drawable.note_type_note;
					break;
			}

			// The drawable is resolved at conversion time, so it comes from whichever activity is
			// current at that moment.
			return CurrentActivityHelper.Current.Resources.GetDrawable(resourceId);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
