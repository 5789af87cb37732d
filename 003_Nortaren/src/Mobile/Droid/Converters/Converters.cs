/*
 * Gathers one instance of each value converter used by the Android views into a single object,
 * each held in a public readonly field that is created with the object. The using aliases give the
 * two event-time converters from Nortaren.Converters shorter type names, and the fields that hold
 * them reuse those names.
 */
using Nortaren.Converters;
using EventTimeToShotConverter = Nortaren.Converters.EventTimeToShotConverterClass;
using EventDateTimeToShotConverter = Nortaren.Converters.EventDateTimeToShotConverterClass;

namespace Nortaren.Mobile.Droid.Converters
{
	public class Converters
	{
		/// <summary>
		/// This is the only field whose name does not end in Converter.
		/// </summary>
		public readonly ExpertPhotoConverterClass ExpertPhotoConverterExemplar = new ExpertPhotoConverterClass();

		/// <summary>
		/// The field and its type share one name; in the new expression that name resolves to the
		/// aliased type.
		/// </summary>
		public readonly EventTimeToShotConverter EventTimeToShotConverter = new EventTimeToShotConverter();

		public readonly EventDateTimeToShotConverter EventDateTimeToShotConverter = new EventDateTimeToShotConverter();

		public readonly EventDatesListConverterClass EventDatesListConverter = new EventDatesListConverterClass();

		public readonly ParticipationTypesListConverter ParticipationTypesListConverter = new ParticipationTypesListConverter();

		public readonly NullVisibilityConverterClass NullVisibilityConverter = new NullVisibilityConverterClass();

		public readonly BannerVisibilityConverterClass BannerVisibilityConverter = new BannerVisibilityConverterClass();

		public readonly NoteTypeDrawableConverterClass NoteTypeDrawableConverter = new NoteTypeDrawableConverterClass();

		public readonly SendNewsButtonTextEnabledConverterClass SendNewsButtonTextEnabledConverter = new SendNewsButtonTextEnabledConverterClass();

		public readonly AppointmentStateDrawableConverterClass AppointmentStateDrawableConverter = new AppointmentStateDrawableConverterClass();

		public readonly BoolVisibilityConverterClass BoolVisibilityConverter = new BoolVisibilityConverterClass();

		public readonly BoolVilisilityInvisibleConverterClass BoolVilisilityInvisibleConverter = new BoolVilisilityInvisibleConverterClass();

		public readonly LanguageListToStringListConverterClass LanguageListToStringListConverter = new LanguageListToStringListConverterClass();

		public readonly StringToColorConverterClass StringToColorConverter = new StringToColorConverterClass();

		public readonly EnumValueConverter EnumValueConverter = new EnumValueConverter();

		public readonly StringToVisibilityConverterClass StringToVisibilityConverter = new StringToVisibilityConverterClass();

		public readonly ImageUrlWidthConverterClass ImageUrlWidthConverter = new ImageUrlWidthConverterClass();
	}
}
