// Stand-in of the device (Mono.Android): Java.Util.Calendar and TimeZone over the host's local time.
using System;

namespace Java.Util
{
	public class Calendar : Java.Lang.Object
	{
		DateTime time = DateTime.Now;
		public static Calendar Instance { get { return new Calendar(); } }
		/// <summary>
		/// Out-of-range fields throw here, whereas Java's default lenient Calendar rolls them over.
		/// </summary>
		public void Set(int year, int month, int day, int hour, int minute, int second) { time = new DateTime(year, month + 1, day, hour, minute, second, DateTimeKind.Local); }
		public long TimeInMillis { get { return new DateTimeOffset(time).ToUnixTimeMilliseconds(); } set { time = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime; } }
	}

	public class TimeZone : Java.Lang.Object
	{
		public static TimeZone Default { get { return new TimeZone { ID = TimeZoneInfo.Local.Id }; } }
		public string ID { get; set; }
	}
}
