/*
 * Keeps app settings as rows of a system entity, where each row pairs a "Parameter" name with a
 * "Value", and reads and writes them through DataManager. Every writer follows the same pattern:
 * find the existing row with that name, delete it, then save a new row built from
 * SettingsManifest, so these setters never add a second row for a name. Readers scan all setting
 * rows, take the first matching name, and fall back to a per-setting default when the row is
 * missing. The conference name and the selected language are cached in static fields. Setting the
 * conference clears the language cache, because language keys are prefixed with the current
 * conference name, or with "global" when there is none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuaroLin.Nortaren.DataManifest;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.Mobile.Core.BL.Managers
{
	public static class SettingManager
	{
		/// <summary>
		/// Internal name of the settings system entity; it is used both to look up the manifest and
		/// as the collection argument of every DataManager call.
		/// </summary>
		private const string SettingsInternalName = "Setting";
        /// <summary>
        /// Key prefix for language settings when no current conference name is set.
        /// </summary>
        private const string Global = "global";
        /// <summary>
        /// Created on demand: the first read with no stored row generates a new Guid and saves it
        /// through the private setter, so later reads return that same value. A stored Value that
        /// is not a valid Guid makes Guid.Parse throw.
        /// </summary>
        public static Guid DeviceId
		{
			get
			{
			    var deviceIdSetting = GetSettingWithParameter("DeviceId");

				if (deviceIdSetting != null)
				{
					return Guid.Parse((String)deviceIdSetting.Fields["Value"].Value);
				}

				var newDeviceId = Guid.NewGuid();
				DeviceId = newDeviceId;
				return newDeviceId;
			}
			// Stored as Guid.ToString(), the hyphenated "D" format, which Guid.Parse reads back.
			private set
			{
				var deviceIdSetting = GetSettingWithParameter("DeviceId");

				if (deviceIdSetting != null)
					DataManager.DeleteSystemItem(deviceIdSetting.ID, SettingsInternalName);

				deviceIdSetting = new SystemEntityBase(SettingsManifest);
				deviceIdSetting.Fields["Parameter"].Value = "DeviceId";
				deviceIdSetting.Fields["Value"].Value = value.ToString();

				DataManager.SaveSystemItem(deviceIdSetting, SettingsInternalName);
			}
		}

	    /// <summary>
	    /// Null when the row is missing or its Value does not parse under the invariant culture.
	    /// The setter writes "MM/dd/yy H:mm:ss zzz", or an empty string for null, which reads back
	    /// as null.
	    /// </summary>
	    public static DateTime? LatestManifestUpdateTime
		{
			get
			{
				var setting = GetSettingWithParameter("LatestManifestUpdateTime");

				DateTime date;
				if (setting != null &&
					DateTime.TryParse((String)setting.Fields["Value"].Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
					return date;

				return null;
			}
			set
			{
				var setting = GetSettingWithParameter("LatestManifestUpdateTime");

				if (setting != null)
					DataManager.DeleteSystemItem(setting.ID, SettingsInternalName);

				setting = new SystemEntityBase(SettingsManifest);
				setting.Fields["Parameter"].Value = "LatestManifestUpdateTime";
				setting.Fields["Value"].Value = value.HasValue ? value.Value.ToString("MM/dd/yy H:mm:ss zzz", CultureInfo.InvariantCulture) : "";

				DataManager.SaveSystemItem(setting, SettingsInternalName);
			}
		}

		/// <summary>
		/// Reads the stored tick count through GetSetting&lt;long&gt;. A missing or unparsable
		/// value yields 0 ticks, which is DateTime.MinValue marked as UTC.
		/// </summary>
		public static DateTime GetChatLastHistoryUpdateTime() {

			var historyLastUpdateTicks = SettingManager.GetSetting<long>("ChatLastHistoryUpdateTimeUtc");
			return new DateTime(historyLastUpdateTicks,DateTimeKind.Utc);
		}

		/// <summary>
		/// Only Ticks is stored and the Kind is dropped, so the getter always treats the value as
		/// UTC, whatever Kind the caller passed.
		/// </summary>
		public static void SetChatLastHistoryUpdateTime(DateTime lastUpdatedDate ) {
			SettingManager.SetSetting("ChatLastHistoryUpdateTimeUtc", lastUpdatedDate.Ticks);
		}

		/// <summary>
		/// Raw string setting; null when no row exists.
		/// </summary>
		public static String ManifestString
		{
			get
			{
				var setting = GetSettingWithParameter("ManifestString");

				if (setting != null)
					return (String)setting.Fields["Value"].Value;

				return null;
			}
			set
			{
				var setting = GetSettingWithParameter("ManifestString");

				if (setting != null)
					DataManager.DeleteSystemItem(setting.ID, SettingsInternalName);

				setting = new SystemEntityBase(SettingsManifest);
				setting.Fields["Parameter"].Value = "ManifestString";
				setting.Fields["Value"].Value = value;

				DataManager.SaveSystemItem(setting, SettingsInternalName);
            }
		}

		/// <summary>
		/// Cache for CurrentConferenceInternalName. It is filled on the first successful read and
		/// replaced by the setter.
		/// </summary>
		private static String currentConferenceInternalName;

		/// <summary>
		/// Serves the cached value when it is non-empty, otherwise loads and caches the stored one.
		/// A stored empty string is returned but not served from the cache, so it is re-read each
		/// time. Null when no row exists.
		/// </summary>
		public static String CurrentConferenceInternalName
		{
			get
			{
				if (!String.IsNullOrEmpty(currentConferenceInternalName))
					return currentConferenceInternalName;

				var conferenceNameSetting = GetSettingWithParameter("CurrentConferenceInternalName");

				if (conferenceNameSetting != null)
				{
					currentConferenceInternalName = (String) conferenceNameSetting.Fields["Value"].Value;
					return currentConferenceInternalName;
				}

				return null;
			}
			set
			{
				var conferenceNameSetting = GetSettingWithParameter("CurrentConferenceInternalName");

				if (conferenceNameSetting != null)
					DataManager.DeleteSystemItem(conferenceNameSetting.ID, SettingsInternalName);

				conferenceNameSetting = new SystemEntityBase(SettingsManifest);
				conferenceNameSetting.Fields["Parameter"].Value = "CurrentConferenceInternalName";
				conferenceNameSetting.Fields["Value"].Value = value;

				DataManager.SaveSystemItem(conferenceNameSetting, SettingsInternalName);
			    currentConferenceInternalName = value;
			    // Language settings are keyed per conference, so the cached language is dropped
			    // and the next SelectedLanguage read loads the new conference's value.
			    curentSelectedLanguage = null;
			}
		}


		/// <summary>
		/// Guid.Empty when the row is missing, its Value is null or empty, or the Value is not a
		/// parseable Guid.
		/// </summary>
		public static Guid MobileUserId
		{
			get
			{
				var userIdSetting = GetSettingWithParameter("UserId");
				Guid result;

				if (userIdSetting != null &&
					!String.IsNullOrEmpty((String)userIdSetting.Fields["Value"].Value) &&
					Guid.TryParse((String)userIdSetting.Fields["Value"].Value, out result))
					return result;

				return Guid.Empty;
			}

			set
			{
				var userIdSetting = GetSettingWithParameter("UserId");

				if (userIdSetting != null)
					DataManager.DeleteSystemItem(userIdSetting.ID, SettingsInternalName);

				userIdSetting = new SystemEntityBase(SettingsManifest);
				userIdSetting.Fields["Parameter"].Value = "UserId";
				userIdSetting.Fields["Value"].Value = value.ToString();

				DataManager.SaveSystemItem(userIdSetting, SettingsInternalName);
			} 
		}

		/// <summary>
		/// Empty string, not null, when no row exists.
		/// </summary>
		public static String UserName
		{
			get
			{
				var userNameSetting = GetSettingWithParameter("UserName");

				if (userNameSetting != null)
					return (String)userNameSetting.Fields["Value"].Value;

				return "";
			}
			set
			{
				var userNameSetting = GetSettingWithParameter("UserName");

				if (userNameSetting != null)
					DataManager.DeleteSystemItem(userNameSetting.ID, SettingsInternalName);

				userNameSetting = new SystemEntityBase(SettingsManifest);
				userNameSetting.Fields["Parameter"].Value = "UserName";
				userNameSetting.Fields["Value"].Value = value;

				DataManager.SaveSystemItem(userNameSetting, SettingsInternalName);
			}
		}

		/// <summary>
		/// Cache for SelectedLanguage under the current scope; cleared whenever
		/// CurrentConferenceInternalName is set.
		/// </summary>
		private static String curentSelectedLanguage;

		/// <summary>
		/// Key is scope + ".SelectedLanguage": conference "conf1" gives "conf1.SelectedLanguage",
		/// and no conference gives "global.SelectedLanguage". A found value is cached; a missing
		/// row returns "" and leaves the cache empty.
		/// </summary>
		public static String SelectedLanguage
		{
			get
			{
				if (!String.IsNullOrEmpty(curentSelectedLanguage)) return curentSelectedLanguage;

				var scope = !String.IsNullOrEmpty(CurrentConferenceInternalName) ? CurrentConferenceInternalName : Global;
				var selectedLanguageSetting = GetSettingWithParameter(scope + ".SelectedLanguage");

				return selectedLanguageSetting != null ?
					   (curentSelectedLanguage = ((String) selectedLanguageSetting.Fields["Value"].Value)) : "";
			}
			set
			{
				var scope = !String.IsNullOrEmpty(CurrentConferenceInternalName) ? CurrentConferenceInternalName : Global;
				var selectedLanguageSetting = GetSettingWithParameter(scope + ".SelectedLanguage");

				if (selectedLanguageSetting != null)
					DataManager.DeleteSystemItem(selectedLanguageSetting.ID, SettingsInternalName);

				selectedLanguageSetting = new SystemEntityBase(SettingsManifest);
				selectedLanguageSetting.Fields["Parameter"].Value = scope + ".SelectedLanguage";
				selectedLanguageSetting.Fields["Value"].Value = value;

				DataManager.SaveSystemItem(selectedLanguageSetting, SettingsInternalName);
			    // Updating the cache after the save lets later reads skip the store scan.
			    curentSelectedLanguage = value;
			}
		}

		/// <summary>
		/// Uses the same scope rule as SelectedLanguage with the suffix ".LoadedLanguage". It is
		/// not cached, so every read scans the store. "" when missing.
		/// </summary>
		public static String LoadedLanguage
		{
			get
			{
				var scope = !String.IsNullOrEmpty(CurrentConferenceInternalName) ? CurrentConferenceInternalName : Global;
				var languageSetting = GetSettingWithParameter(scope + ".LoadedLanguage");

				return languageSetting != null ? (String)languageSetting.Fields["Value"].Value : "";
			}
			set
			{
				var scope = !String.IsNullOrEmpty(CurrentConferenceInternalName) ? CurrentConferenceInternalName : Global;
				var languageSetting = GetSettingWithParameter(scope + ".LoadedLanguage");

				if (languageSetting != null)
					DataManager.DeleteSystemItem(languageSetting.ID, SettingsInternalName);

				languageSetting = new SystemEntityBase(SettingsManifest);
				languageSetting.Fields["Parameter"].Value = scope + ".LoadedLanguage";
				languageSetting.Fields["Value"].Value = value;

				DataManager.SaveSystemItem(languageSetting, SettingsInternalName);
			}
		}

		/// <summary>
		/// The list is stored as one newline-joined string and split back on read: ["a","b"] is
		/// saved as "a\nb" and read back as ["a","b"]. A missing row or a non-string Value gives an
		/// empty list.
		/// </summary>
		public static List<string> TagsFilterState
		{
			get
			{
				var setting = GetSettingWithParameter("TagsFilterState");

				if (setting != null && setting.Fields["Value"].Value is String)
				{
					return ((string)setting.Fields["Value"].Value).Split('\n').ToList();
				}

				return new List<string>();
			}
			set
			{
				var setting = GetSettingWithParameter("TagsFilterState");

				if (setting != null)
					DataManager.DeleteSystemItem(setting.ID, SettingsInternalName);

				// The first item is added as is and each later item gets a "\n" prefix. An empty
				// list leaves result null, and that null is read back as an empty list.
				String result = null;
				foreach (String s in value)
					if (result != null)
						result += String.Format("\n{0}", s);
					else
						result = s;

				setting = new SystemEntityBase(SettingsManifest);
				setting.Fields["Parameter"].Value = "TagsFilterState";
				setting.Fields["Value"].Value = result;

				DataManager.SaveSystemItem(setting, SettingsInternalName);
			}
		}

        /// <summary>
        /// Always five minutes; assigned values are not stored.
        /// </summary>
        public static TimeSpan RemindBeforeTime
        {
            get
		    {
		        return new TimeSpan(0,5,0);
		    }  
            set { }
        }

        public static bool NotificationsSwitcher
        {
            get {
                // True when no row exists; otherwise the Value is parsed as Int32 and is true when
                // it is greater than 0. The setter stores the bool object itself.
                var setting = GetSettingWithParameter("NotificationsSwitcher");
                return setting == null || Int32.Parse((String)setting.Fields["Value"].Value) > 0;
            }
            set
            {
                var setting = GetSettingWithParameter("NotificationsSwitcher");

                if (setting != null)
                    DataManager.DeleteSystemItem(setting.ID, SettingsInternalName);

                setting = new SystemEntityBase(SettingsManifest);
                setting.Fields["Parameter"].Value = "NotificationsSwitcher";
                setting.Fields["Value"].Value = value;

                DataManager.SaveSystemItem(setting, SettingsInternalName);
            }
        }

		/// <summary>
		/// PredefinedFalse when no row exists; otherwise the stored text is parsed
		/// case-insensitively as a UserSelectableBool member name. The setter stores the enum value
		/// object.
		/// </summary>
		public static UserSelectableBool EnablePushNotifications
		{
			get
			{
				var setting = GetSettingWithParameter("EnablePushNotifications");

				return setting != null ? 
                    (UserSelectableBool)Enum.Parse(typeof(UserSelectableBool), (String)setting.Fields["Value"].Value, true) : 
                    UserSelectableBool.PredefinedFalse;
			}
			set
			{
				var setting = GetSettingWithParameter("EnablePushNotifications");

				if (setting != null)
					DataManager.DeleteSystemItem(setting.ID, SettingsInternalName);

				setting = new SystemEntityBase(SettingsManifest);
				setting.Fields["Parameter"].Value = "EnablePushNotifications";
				setting.Fields["Value"].Value = value;

				DataManager.SaveSystemItem(setting, SettingsInternalName);
			}
		}

		/// <summary>
		/// Same storage and default rules as EnablePushNotifications, under its own key.
		/// </summary>
		public static UserSelectableBool EnableGeoLocation
		{
			get
			{
				var setting = GetSettingWithParameter("EnableGeoLocation");

				return setting != null ?
					(UserSelectableBool)Enum.Parse(typeof(UserSelectableBool), (String)setting.Fields["Value"].Value, true) :
					UserSelectableBool.PredefinedFalse;
			}
			set
			{
				var setting = GetSettingWithParameter("EnableGeoLocation");

				if (setting != null)
					DataManager.DeleteSystemItem(setting.ID, SettingsInternalName);

				setting = new SystemEntityBase(SettingsManifest);
				setting.Fields["Parameter"].Value = "EnableGeoLocation";
				setting.Fields["Value"].Value = value;

				DataManager.SaveSystemItem(setting, SettingsInternalName);
			}
		}

		/// <summary>
		/// Manifest used to build every new setting row, looked up in
		/// EntitiesManager.SystemEntities on each access.
		/// </summary>
		private static EntityManifest SettingsManifest
		{
			get { return EntitiesManager.SystemEntities[SettingsInternalName]; }
		}

		/// <summary>
		/// Per-entity key "LatestUpdateTime.{entityName}", so "Events" maps to
		/// "LatestUpdateTime.Events". It uses the same parse rules as LatestManifestUpdateTime:
		/// null when the row is missing or the value does not parse.
		/// </summary>
		public static DateTime? GetLatestUpdateTime(String entityName)
		{
			var setting = GetSettingWithParameter(String.Format("LatestUpdateTime.{0}", entityName));

			DateTime date;
			if (setting != null &&
					DateTime.TryParse((String)setting.Fields["Value"].Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return date;

			return null;
		}

		/// <summary>
		/// Writes the same format as LatestManifestUpdateTime; null is stored as "" and reads back
		/// as null.
		/// </summary>
		public static void SetLatestUpdateTime(String entityName, DateTime? date)
		{
			var setting = GetSettingWithParameter(String.Format("LatestUpdateTime.{0}", entityName));

			if (setting != null)
				DataManager.DeleteSystemItem(setting.ID, SettingsInternalName);

			setting = new SystemEntityBase(SettingsManifest);
			setting.Fields["Parameter"].Value = String.Format("LatestUpdateTime.{0}", entityName);
			setting.Fields["Value"].Value = date.HasValue ? date.Value.ToString("MM/dd/yy H:mm:ss zzz", CultureInfo.InvariantCulture) : "";

			DataManager.SaveSystemItem(setting, SettingsInternalName);
		}

        /// <summary>
        /// default(T) when no row exists. For bool, int and int?, the stored Value is cast to
        /// string and parsed as Int32, and bool is true when the result is greater than 0: "3"
        /// gives true, "0" gives false, "abc" gives default(T). Int64 is parsed the same way.
        /// </summary>
        public static T GetSetting<T>(String settingName)
        {
            var setting = GetSettingWithParameter(settingName);

            if (setting != null)
            {
                var value = setting.Fields["Value"].Value;

                var isBool = typeof(T) == typeof(bool);
                var isNullableInt32 = typeof(T) == typeof(Int32?);
                if (isBool || typeof(T) == typeof(Int32) || isNullableInt32)
                {
                    int result;
                    if (Int32.TryParse((String) value, out result))
                    {
                        // The result is boxed to object so it can be cast to T; a boxed int
                        // unboxes to both int and int?.
                        var returnValue = isBool ? (object) (result > 0) : result;
                        return (T) returnValue;
                    }
                    else
                    {
                        return default(T);
                    }
                }

                if (typeof (T) == typeof (Int64))
                {
                    long result;
                    if (Int64.TryParse((String) value, out result))
                    {
                        object returnValue = result;
                        return (T) returnValue;
                    }
                    else
                    {
                        return default(T);
                    }
                }


                // For any other T the stored object is cast directly, which throws
                // InvalidCastException if its runtime type is not T.
                return (T) value;
            }

            return default(T);
        }

        /// <summary>
        /// General writer used by the typed setters above; the object is stored as given, without
        /// conversion to string.
        /// </summary>
        public static void SetSetting(String settingName, Object value)
        {
            var setting = GetSettingWithParameter(settingName);

            if (setting != null)
                DataManager.DeleteSystemItem(setting.ID, SettingsInternalName);

            setting = new SystemEntityBase(SettingsManifest);
            setting.Fields["Parameter"].Value = settingName;
            setting.Fields["Value"].Value = value;

            DataManager.SaveSystemItem(setting, SettingsInternalName);
        }

        /// <summary>
        /// The key is the conference name followed directly by "FullyUpdated", with no separator,
        /// for example "conf1FullyUpdated". False when missing; otherwise the Value is parsed as
        /// Int32 and is true when greater than 0.
        /// </summary>
        public static bool GetIsConferenceFullyUpdated(string conferenceInternalName)
        {
            var setting = GetSettingWithParameter(String.Format("{0}FullyUpdated", conferenceInternalName));

            return (setting != null && Int32.Parse((String) setting.Fields["Value"].Value) > 0);
        }

        /// <summary>
        /// Stores the Boolean object itself under the same key.
        /// </summary>
        public static void SetIsConferenceFullyUpdated(string conferenceInternalName, Boolean value)
        {
            var setting = GetSettingWithParameter(String.Format("{0}FullyUpdated", conferenceInternalName));

            if (setting != null)
                DataManager.DeleteSystemItem(setting.ID, SettingsInternalName);

            setting = new SystemEntityBase(SettingsManifest);
            setting.Fields["Parameter"].Value = String.Format("{0}FullyUpdated", conferenceInternalName);
            setting.Fields["Value"].Value = value;

            DataManager.SaveSystemItem(setting, SettingsInternalName);
        }

        /// <summary>
        /// Runs once before the first member access and calls EntitiesManager.GetCachePriority with
        /// null and an empty string, discarding the result.
        /// </summary>
        static SettingManager()
        {
            EntitiesManager.GetCachePriority(null, "");
        }

        /// <summary>
        /// Loads every setting row into a list and returns the first whose Parameter matches
        /// exactly (ordinal, case-sensitive), or null. Each property read and write pays for this
        /// full scan.
        /// </summary>
        private static BusinessEntityBase GetSettingWithParameter(string parametrName)
        {
            return DataManager.GetSystemItems(SettingsInternalName).ToList().FirstOrDefault(
                                            o =>
                                            (String)o.Fields["Parameter"].Value == parametrName);
        }

	    /// <summary>
	    /// Uses the same scan as GetSettingWithParameter and is true when any row has the name,
	    /// whatever its value.
	    /// </summary>
	    public static bool ContainsSetting(string settingName)
	    {
            return DataManager.GetSystemItems(SettingsInternalName).ToList().FirstOrDefault(
                                            o =>
                                            (String)o.Fields["Parameter"].Value == settingName) != null;
	    }
	}
}
