// Stand-in of the device (Mono.Android): Android.Provider, the calendar and contacts contracts (URIs and column names of the public SDK).
using Android.Net;

namespace Android.Provider
{
	public enum PhoneDataKind { Home = 1, Mobile = 2, Work = 3, Other = 7 }
	public enum EmailDataKind { Home = 1, Work = 2, Other = 3, Mobile = 4 }
	public enum OrganizationDataKind { Work = 1, Other = 2 }

	public static class CalendarContract
	{
		public const string Authority = "com.android.calendar";
		public static class Events
		{
			public static readonly Uri ContentUri = Uri.Parse("content://com.android.calendar/events");
			public static class InterfaceConsts { public const string Dtstart = "dtstart", Dtend = "dtend", Title = "title", Description = "description", CalendarId = "calendar_id", EventTimezone = "eventTimezone"; }
		}
		public static class Calendars
		{
			public static readonly Uri ContentUri = Uri.Parse("content://com.android.calendar/calendars");
			public const string Name = "name";
		}
	}

	public static class ContactsContract
	{
		public const string Authority = "com.android.contacts";
		public static class RawContacts
		{
			public static readonly Uri ContentUri = Uri.Parse("content://com.android.contacts/raw_contacts");
			public static class InterfaceConsts { public const string AccountType = "account_type", AccountName = "account_name", Id = "_id"; }
		}
		public static class Data
		{
			public static readonly Uri ContentUri = Uri.Parse("content://com.android.contacts/data");
			public static class InterfaceConsts { public const string RawContactId = "raw_contact_id", Mimetype = "mimetype", Data = "data1", Type = "data2"; }
		}
		public static class CommonDataKinds
		{
			public static class StructuredName
			{
				public const string ContentItemType = "vnd.android.cursor.item/name";
				public const string DisplayName = "data1", GivenName = "data2", FamilyName = "data3", MiddleName = "data5";
			}
			public static class Phone
			{
				public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
				public const string Number = "data1";
				public static class InterfaceConsts { public const string Type = "data2", Data = "data1", Label = "data3"; }
			}
			public static class Email
			{
				public const string ContentItemType = "vnd.android.cursor.item/email_v2";
				public const string Address = "data1";
				public static class InterfaceConsts { public const string Data = "data1", Type = "data2", Label = "data3"; }
			}
			public static class Organization
			{
				public const string ContentItemType = "vnd.android.cursor.item/organization";
				public const string Company = "data1", Title = "data4";
				public static class InterfaceConsts { public const string Type = "data2", Data = "data1"; }
			}
			public static class Photo
			{
				public const string ContentItemType = "vnd.android.cursor.item/photo";
				public const string PhotoColumnId = "data15";
			}
		}
	}
}
