/*
 * Static class of fixed app settings: feature switches for contacts, calendar, appointments,
 * messaging, sharing and permissions, plus welcome tour images, a default accent color, supported
 * languages and error-reporting app ids.
 */
using System;
using System.Collections.Generic;
using global::Android;
using global::Android.Content;
using global::Android.Graphics;
using global::Nortaren.ApplicationObjects;
using Nortaren.ViewModels.Menu;

namespace Nortaren
{
	public static class ApplicationConstants
	{
        public const string AppInternalName = "3e664c14-70b1-49bd-b4dd-d5f3e880a97c";
		public const double AppVersion = 1.0;

		// should the app include the option to allow user to add the selected experts to Contacts
		public const bool AllowAddingExpertToContacts = false;

		public const bool AllowAddingEventsToCalendar = false;

		public const bool IsAppointmentsSupported = false;
		public const bool IsMessagingSupported = true;
		public const bool IsMessagingViaChat = true;

		// Android-only settings 
        public const bool ShowShareExpertButton = false;

        /// <summary>
        /// Unlike the constants here, this reads MenuListViewModel.Instance.IsInGridMode on every
        /// access, so its value can change while the app runs.
        /// </summary>
        [System.Obsolete("use MenuListViewModel.Instance.IsInGridMode")]
        public static bool UseTiledMenu { get { return ViewModels.Menu.MenuListViewModel.Instance.IsInGridMode; } }
		public const bool IsAccessByPermissions = false;
		public const bool SingleAuthorization = false;
		/// <summary>
		/// The iterator yields the two file names in this order, starting afresh on each
		/// enumeration.
		/// </summary>
		public static IEnumerable<string> WelcomeTourImages { get { yield return "guide1.png"; yield return "guide2.png"; } }

		// This is a default parameter.
		public const string DefaultAccentColor = "#377D80";

		/// <summary>
		/// Each entry pairs a culture code with a display name, separated by '|'.
		/// </summary>
		public static readonly string[] SupportedLanguage = { "en-Us|English", "ru-Ru|Русский" };
		public const string BugSenseIOSAppId = "YOUR_BUGSENSE_IOS_APP_ID";
		public const string BugSenseAndroidAppId = "YOUR_BUGSENSE_ANDROID_APP_ID";
	}
}
