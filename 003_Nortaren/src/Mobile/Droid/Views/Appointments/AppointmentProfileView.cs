/*
 * Drives the appointment profile screen and its time-picker popup. On start, the view subscribes
 * to its view model's PropertyChanged and calls UpdateData; whenever IsLoading changes, a progress
 * dialog is shown or dismissed. Tapping the date row opens a list dialog of AvalibleDates that
 * calls SetDate. Tapping the time row opens TimePickerDialogFragment, which is handed the same
 * view model, merges the picked hour and minute into SelectedDate and calls SetTime. Both popups
 * work on the one shared view model instance.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Nortaren.Mobile.Droid.Controls;
using Nortaren.Mobile.Droid.Controls.Dialogs;
using Nortaren.Mobile.Droid.Localization;
using Nortaren.ViewModels.Appointments;
using Java.Lang;

namespace Nortaren.Mobile.Droid.Views.Appointments
{
    public class AppointmentProfileView : BaseView<AppointmentProfilePageViewModel>
    {
        private ProgressDialog progressDialog;

        /// <summary>
        /// The date and time rows are wired to their dialogs here, once per view creation.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            SetHeaderContent(Resource.Layout.Header_AppointmentProfileView);

            var view = this.BindingInflate(Resource.Layout.AppointmentProfileView, null);

            var dateCelLayout = view.FindViewById<RelativeLayout>(Resource.Id.AppointmentProfileAppointmentDateLayout);
            var timeCelLayout = view.FindViewById<RelativeLayout>(Resource.Id.AppointmentProfileAppointmentTimeLayout);

            dateCelLayout.Click += ShowDateDialog;
            timeCelLayout.Click += ShowTimeDialog;
            
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times OnStart runs for the same view model.
            ViewModel.PropertyChanged -= PropertyChanged;
            ViewModel.PropertyChanged += PropertyChanged;
            ViewModel.UpdateData();
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsLoading matters here; other property names pass through without effect.
            if (e.PropertyName == "IsLoading")
            {
                if (ViewModel.IsLoading)
                {
                    ShowLoading();
                    return;
                }

                HideLoading();
            }
        }

        /// <summary>
        /// The existing dialog is reused only while its ShowsDialog flag is set; otherwise a fresh
        /// ProgressDialog is created before Show is called.
        /// </summary>
        private void ShowLoading()
        {
            if (progressDialog == null || !progressDialog.ShowsDialog)
            {
                progressDialog = new ProgressDialog();
            }

            progressDialog.Show(FragmentManager, null);
        }

        /// <summary>
        /// Does nothing if no loading dialog has been created yet.
        /// </summary>
        private void HideLoading()
        {
            if (progressDialog != null)
            {
                progressDialog.Dismiss();
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            // Closes any loading dialog when the view is paused, so it does not stay on screen
            // after leaving.
            HideLoading();
        }

        private void ShowTimeDialog(object sender, EventArgs e)
        {
           // The dialog fragment reads and updates this same view model instance when OK is
           // pressed.
           var timePicker = new TimePickerDialogFragment
                {
                    ViewModel = ViewModel,
                };
            timePicker.Show(FragmentManager, null);
        }

        private void ShowDateDialog(object sender, EventArgs e)
        {
            // Example: a SelectedDate of 14:30 on a given day becomes 00:30 after AddHours(-14),
            // then 00:00 after AddMinutes(-30). Seconds and the date are left as they are.
            DateTime startDateTime = ViewModel.SelectedDate;
            startDateTime = startDateTime.AddHours(-startDateTime.Hour).AddMinutes(-startDateTime.Minute); //HACK correct datetimes

            var dlg = new UniversalSingleDialog<DatePickerListItemControl,DateTime>(activity, ViewModel.AvalibleDates,startDateTime);
            dlg.PopupTitle = Nortaren.Localization.LocalizationStrings.Instance.AppointmentSelectMeetingDate;
            dlg.ItemSelected += (s, args) =>
                                    {
                                        // DateTime.MinValue is treated as "no selection", so
                                        // SetDate is skipped for it.
                                        if (args.SelectedItem != DateTime.MinValue)
                                        {
                                            ViewModel.SetDate(args.SelectedItem);
                                        };
                                    };
            // The dialog is not shown if the hosting activity is already finishing.
            if (!activity.IsFinishing)
            {
                dlg.Show();
            }
        }
    }

    public class TimePickerDialogFragment : MvxDialogFragment
    {
        /// <summary>
        /// The empty default handler lets OnDismiss raise the event without checking for null.
        /// </summary>
        public event EventHandler<EventArgs> Dismissed = (sender, args) => { };

        private RangeTimePicker timePicker;

        private Button okButton;

        /// <summary>
        /// Casts the fragment's ViewModel, which ShowTimeDialog assigns before Show; the cast
        /// throws if another type was assigned.
        /// </summary>
        public AppointmentProfilePageViewModel AppointmentProfilePageViewModel
        {
            get { return (AppointmentProfilePageViewModel)ViewModel; }
        }

        public override void OnResume()
        {
            base.OnResume();
            // int.Parse throws FormatException if the localized ApplicationStyle value is not an
            // integer.
            this.Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            this.SetStyle((int)DialogFragmentStyle.NoFrame, int.Parse(ViewLocalizationStrings.Instance.ApplicationStyle));
        }

        public override Dialog OnCreateDialog(Bundle savedState)
        {
            // Sets up the binding context that BindingInflate uses below.
            EnsureBindingContextSet(savedState);
            var dlg = base.OnCreateDialog(savedState);
            dlg.RequestWindowFeature((int)WindowFeatures.NoTitle);

            var view = this.BindingInflate(Resource.Layout.AppointmentDialogTimePickerView, null);

            timePicker = view.FindViewById<RangeTimePicker>(Resource.Id.AppointmentDialogTimePicker_Picker);
            okButton = view.FindViewById<Button>(Resource.Id.AppointmentDialogTimePicker_OkButton);
            okButton.Click += (param0, param1) =>
                                  {
            
                                      // Only the time of day is replaced and the date is kept.
                                      // Example: SelectedDate 10:15 and a picked 14:40 gives
                                      // AddHours(4) = 14:15, then AddMinutes(25) = 14:40.
                                      DateTime selectedDate = AppointmentProfilePageViewModel.SelectedDate;
                                      selectedDate = selectedDate.AddHours(timePicker.SelectedHour - selectedDate.Hour);
                                      selectedDate = selectedDate.AddMinutes(timePicker.SelectedMinute - selectedDate.Minute);

                                      // The interval is passed as whole minutes. For example, a
                                      // 30-minute TimeSpan becomes 30, and fractional minutes are
                                      // truncated by the int cast.
                                      AppointmentProfilePageViewModel.SetTime(selectedDate, (int)AppointmentProfilePageViewModel.SelectedInterval.TotalMinutes);

                                      this.Dismiss();
                                  };

            dlg.SetContentView(view);

            return dlg;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // Notifies subscribers after the base dismissal has run.
            Dismissed(this, new EventArgs());
        }

        public delegate void DialogDismissed(object sender, EventArgs e);
    }
}
