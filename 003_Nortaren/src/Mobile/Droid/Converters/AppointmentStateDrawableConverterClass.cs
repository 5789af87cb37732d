/*
 * A binding converter that maps an appointment State to its status drawable, taken from the
 * current activity's resources; converting back returns null.
 */
namespace Nortaren.Mobile.Droid.Converters
{
    using Cirrious.CrossCore.Converters;
    using System;
    using System.Globalization;

    using Views;

    using Nortaren.Mobile.Droid.Localization;
    using Nortaren.ViewModels.Appointments;

    public class AppointmentStateDrawableConverterClass : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other type, null included, throws ArgumentException.
            if (!(value is AppointmentInfoViewModel.State))
            {
                throw new ArgumentException("You can pass only NoteType to this converter");
            }

            // A State not handled below leaves the id at 0 when it is passed to GetDrawable.
            int resourceId = 0;

            switch ((AppointmentInfoViewModel.State)value)
            {
                case AppointmentInfoViewModel.State.Outgoing:
                    resourceId = Resource.Drawable.appointment_state_outgoing;
                    break;
                case AppointmentInfoViewModel.State.Incoming:
                    resourceId = Resource.Drawable.appointment_state_incoming;
                    break;
                case AppointmentInfoViewModel.State.Declined:
                    resourceId = Resource.Drawable.appointment_state_declined;
                    break;
                case AppointmentInfoViewModel.State.Approved:
                // Passed appointments share the approved icon.
                case AppointmentInfoViewModel.State.Passed:
                    resourceId =  Resource.Drawable.appointment_state_approved;
                    break;
            }

            // The drawable is resolved through whichever activity CurrentActivityHelper.Current
            // returns at the time of conversion.
            return CurrentActivityHelper.Current.Resources.GetDrawable(resourceId);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
