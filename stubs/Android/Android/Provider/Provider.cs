// Stand-in of the device (Mono.Android): Android.Provider, the calendar and contacts contracts (URIs and column names of the public SDK).
using Android.Net;

namespace Android.Provider
{
	/// <summary>
	/// Only Mobile and Work exist here; Android defines more phone and email kinds, such as Home,
	/// with their own numbers.
	/// </summary>
	public enum PhoneDataKind { Mobile = 2 }
	public enum EmailDataKind { Work = 2 }

	public static class CalendarContract
	{
		public const string Authority = "com.android.calendar";
		public static class Events
		{
			public static readonly Uri ContentUri = Uri.Parse("content://com.android.calendar/events");
		}
		public static class Calendars
		{
			public static readonly Uri ContentUri = Uri.Parse("content://com.android.calendar/calendars");
		}
	}

	public static class ContactsContract
	{
		public const string Authority = "com.android.contacts";
		public static class RawContacts
		{
			public static readonly Uri ContentUri = Uri.Parse("content://com.android.contacts/raw_contacts");
			public static class InterfaceConsts { public const string AccountType = "account_type", AccountName = "account_name"; }
		}
		public static class Data
		{
			public static readonly Uri ContentUri = Uri.Parse("content://com.android.contacts/data");
			public static class InterfaceConsts { public const string RawContactId = "raw_contact_id", Mimetype = "mimetype"; }
		}
		public static class CommonDataKinds
		{
			public static class StructuredName
			{
				public const string ContentItemType = "vnd.android.cursor.item/name";
				public const string GivenName = "data2", FamilyName = "data3", MiddleName = "data5";
			}
			public static class Phone
			{
				public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
				public const string Number = "data1";
				public static class InterfaceConsts { public const string Type = "data2"; }
			}
			public static class Email
			{
				public const string ContentItemType = "vnd.android.cursor.item/email_v2";
				public static class InterfaceConsts { public const string Data = "data1", Type = "data2"; }
			}
			public static class Organization
			{
				public const string ContentItemType = "vnd.android.cursor.item/organization";
				public const string Company = "data1", Title = "data4";
				public static class InterfaceConsts { public const string Type = "data2"; }
			}
			public static class Photo
			{
				public const string ContentItemType = "vnd.android.cursor.item/photo";
				public const string PhotoColumnId = "data15";
			}
		}
	}
}
