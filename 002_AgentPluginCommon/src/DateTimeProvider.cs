using System;

namespace AgentPluginCommon {
	/// <summary>
	/// This is a replacement for the Unit Testing API Shim
	///
	/// It stores and represents a single clock, that can be advanced externally.
	/// </summary>
	public class TestTimeProvider : IDateTimeProvider {
		private DateTime currentTime;

		/// <summary>
		/// Start at now.  We assume DST is unknown here.
		/// </summary>
		public TestTimeProvider()
			:this(DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified), TimeZoneInfo.Local) {
		}

		/// <summary>
		/// Create new clock with given time, which must be of Unspecified kind.
		/// </summary>
		/// <param name="initialTime"></param>
		public TestTimeProvider(DateTime initialTime, TimeZoneInfo timeZone) {
			// The time is held as Unspecified wall-clock time. ConvertTimeToUtc rejects a
			// Local-kind value paired with a zone other than the machine zone.
			if (initialTime.Kind != DateTimeKind.Unspecified)
				throw new ArgumentException("Need to provide DateTime of kind Unspecified", "initialTime");
			currentTime = initialTime;
			LocalTimeZone = timeZone;
		}

		/// <summary>
		/// Advance time
		/// </summary>
		/// <param name="duration"></param>
		public void Advance(TimeSpan duration) {
			currentTime += duration;
		}

		/// <summary>
		/// Set time
		/// </summary>
		/// <param name="newTime"></param>
		public void Set(DateTime newTime) {
			if (newTime.Kind != DateTimeKind.Unspecified)
				throw new ArgumentException("Need to provide DateTime of kind Unspecified", "newTime");
			currentTime = newTime;
		}

		/// <summary>
		/// Get current time, as Local time
		/// </summary>
		public DateTime Now {
			// Relabels the stored wall-clock time as Local, even when LocalTimeZone is not the
			// machine zone.
			get { return DateTime.SpecifyKind(currentTime, DateTimeKind.Local); }
		}

		/// <summary>
		/// Get current time, as Utc time
		/// </summary>
		public DateTime UtcNow {
			// Converts through the configured zone. A time that falls in a daylight-saving gap
			// throws from ConvertTimeToUtc.
			get { return TimeZoneInfo.ConvertTimeToUtc(currentTime, LocalTimeZone); }
		}

		/// <summary>
		/// Get the local time zone returned by this object
		/// </summary>
		public TimeZoneInfo LocalTimeZone {
			get;
			private set;
		}
	}

	/// <summary>
	/// This provider is intended as a temporary implementation to transition
	/// to classes making use of local/utc values.
	/// </summary>
	public struct LocalDateTime : IComparable {
		public readonly DateTime Value;

		public LocalDateTime(DateTime value) {
			// The implicit conversion from DateTime also runs this check, so Utc or Unspecified
			// values throw.
			if (value.Kind != DateTimeKind.Local)
				throw new ArgumentException("DateTime is not local", "value");
			Value = value;
		}

		public static implicit operator LocalDateTime(DateTime value) {
			return new LocalDateTime(value);
		}

		public static bool operator <(LocalDateTime x, LocalDateTime y) {
			return x.Value < y.Value;
		}
		public static bool operator <=(LocalDateTime x, LocalDateTime y) {
			return x.Value <= y.Value;
		}
		public static bool operator >(LocalDateTime x, LocalDateTime y) {
			return x.Value > y.Value;
		}
		public static bool operator >=(LocalDateTime x, LocalDateTime y) {
			return x.Value >= y.Value;
		}
		public static bool operator ==(LocalDateTime x, LocalDateTime y) {
			return x.Value == y.Value;
		}
		public static bool operator !=(LocalDateTime x, LocalDateTime y) {
			return x.Value != y.Value;
		}
		public static LocalDateTime operator +(LocalDateTime x, TimeSpan d) {
			// Arithmetic is on wall-clock ticks, with no daylight-saving adjustment.
			return new LocalDateTime(x.Value + d);
		}
		public static LocalDateTime operator -(LocalDateTime x, TimeSpan d) {
			return new LocalDateTime(x.Value - d);
		}

		public TimeSpan Subtract(LocalDateTime dateTime) {
			return Value.Subtract(dateTime.Value);
		}

		public static LocalDateTime Now {
			get { return new LocalDateTime(DateTimeProvider.Now); }
		}

		public UtcDateTime ToUniversal() {
			// Uses the provider's zone, not the machine zone. The kind is cleared so
			// ConvertTimeToUtc accepts a non-machine zone.
			return new UtcDateTime(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(Value, DateTimeKind.Unspecified), DateTimeProvider.LocalTimeZone));
		}

		public LocalDateTime HourFloor() {
			// Integer division of ticks truncates to the hour. For example, 10:37:15 becomes
			// 10:00:00.
			return new LocalDateTime(new DateTime(Value.Ticks / TimeSpan.TicksPerHour * TimeSpan.TicksPerHour, DateTimeKind.Local));
		}

		public LocalDateTime HourCeiling() {
			// Rounds up unless already on the hour. For example, 10:37 becomes 11:00, and 10:00
			// stays 10:00.
			return new LocalDateTime(new DateTime((Value.Ticks + TimeSpan.TicksPerHour - 1) / TimeSpan.TicksPerHour * TimeSpan.TicksPerHour, DateTimeKind.Local));
		}

		public string ToString(string format) {
			return Value.ToString(format);
		}

		public override string ToString() {
			return string.Format("LocalDateTime({0:O})", Value);
		}

		public override bool Equals(object obj) {
			if (obj is LocalDateTime) return ((LocalDateTime) obj).Value == Value;
			return false;
		}

		public int CompareTo(object obj) {
			return Value.CompareTo(((LocalDateTime) obj).Value);
		}

		public override int GetHashCode() {
			return Value.GetHashCode();
		}
	}

	/// <summary>
	/// This isn't strictly speaking a date time on its own - a timezone offset
	/// exists but the only way to usefully use the time embedded in the struct
	/// is to have the same time zone info used when a conversion is needed.
	///
	/// The default use of this struct is the same as the LocalDateTime but
	/// when parsing string-based times which include timezone info, the
	/// result is stored as this type and can betreated equally to the other
	/// types.
	///
	/// It is expected that the backend storage mechanism used to capture
	/// these dates (via JSON) will artificially convert these dates to Utc
	/// values due to the particulars of that mechanism, so when that occurs
	/// these values cannot be distinguished from other utc times.
	/// </summary>
	public struct TimeZoneDateTime : IComparable {
		public readonly DateTime Value;
		public readonly TimeZoneInfo TimeZone;

		public TimeZoneDateTime(DateTime value, TimeZoneInfo tzInfo) {
			// Local and Unspecified values are both accepted, and their Kind is kept as given.
			if (value.Kind == DateTimeKind.Utc)
				throw new ArgumentException("DateTime is not local/unspecified", "value");
			Value = value;
			TimeZone = tzInfo;
		}

		public static implicit operator TimeZoneDateTime(DateTime value) {
			// Pairs the value with the provider's zone. A Utc-kind DateTime throws.
			return new TimeZoneDateTime(value, DateTimeProvider.LocalTimeZone);
		}

		public static TimeZoneDateTime Now {
			get { return new TimeZoneDateTime(DateTimeProvider.Now, DateTimeProvider.LocalTimeZone); }
		}

		public UtcDateTime ToUniversal() {
			return new UtcDateTime(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(Value, DateTimeKind.Unspecified), TimeZone));
		}

		public override string ToString() {
			return string.Format("TimeZoneDateTime(\"{0:O}\", \"{1}\")", Value, TimeZone);
		}

		/// <summary>
		/// Comparison operators, including == and !=, look only at Value and ignore TimeZone.
		/// Equals also requires the same TimeZone.
		/// </summary>
		public static bool operator <(TimeZoneDateTime x, TimeZoneDateTime y) {
			return x.Value < y.Value;
		}
		public static bool operator <=(TimeZoneDateTime x, TimeZoneDateTime y) {
			return x.Value <= y.Value;
		}
		public static bool operator >(TimeZoneDateTime x, TimeZoneDateTime y) {
			return x.Value > y.Value;
		}
		public static bool operator >=(TimeZoneDateTime x, TimeZoneDateTime y) {
			return x.Value >= y.Value;
		}
		public static bool operator ==(TimeZoneDateTime x, TimeZoneDateTime y) {
			return x.Value == y.Value;
		}
		public static bool operator !=(TimeZoneDateTime x, TimeZoneDateTime y) {
			return x.Value != y.Value;
		}
		public static TimeZoneDateTime operator +(TimeZoneDateTime x, TimeSpan d) {
			return new TimeZoneDateTime(x.Value + d, x.TimeZone);
		}
		public static TimeZoneDateTime operator -(TimeZoneDateTime x, TimeSpan d) {
			return new TimeZoneDateTime(x.Value - d, x.TimeZone);
		}

		public override bool Equals(object obj) {
			if (obj is TimeZoneDateTime) {
				var x = (TimeZoneDateTime) obj;
				return x.Value == Value && x.TimeZone == TimeZone;
			}
			return false;
		}

		public int CompareTo(object obj) {
			return Value.CompareTo(((TimeZoneDateTime) obj).Value);
		}

		public override int GetHashCode() {
			return Value.GetHashCode() ^ TimeZone.GetHashCode();
		}
	}

	/// <summary>
	/// This provider is intended as a temporary implementation to transition
	/// to classes making use of local/utc values.
	/// </summary>
	public struct UtcDateTime : IComparable {
		public readonly DateTime Value;

		public UtcDateTime(DateTime value) {
			if (value.Kind != DateTimeKind.Utc)
				throw new ArgumentException("DateTime is not Utc", "value");
			Value = value;
		}

		public static implicit operator UtcDateTime(DateTime value) {
			// Throws unless the kind is Utc. Deserialized values may first need AsUtcKind.
			return new UtcDateTime(value);
		}

		public static UtcDateTime Now {
			get { return new UtcDateTime(DateTimeProvider.UtcNow); }
		}

		public LocalDateTime ToLocal() {
			// ConvertTimeFromUtc returns Local kind only for the machine zone. AsLocalKind
			// relabels the result so a provider-supplied zone passes the LocalDateTime check.
			return new LocalDateTime(TimeZoneInfo.ConvertTimeFromUtc(Value, DateTimeProvider.LocalTimeZone).AsLocalKind());
		}

		public TimeZoneDateTime ToTimeZone(TimeZoneInfo timeZoneInfo) {
			// For a zone with Id "UTC", the value is kept unconverted and only relabelled as
			// Unspecified.
			if (timeZoneInfo.Id == "UTC") {
				return new TimeZoneDateTime(DateTime.SpecifyKind(Value, DateTimeKind.Unspecified), timeZoneInfo);
			}
			return new TimeZoneDateTime(TimeZoneInfo.ConvertTimeFromUtc(Value, timeZoneInfo), timeZoneInfo);
		}

		public string ToString(string format) {
			return Value.ToString(format);
		}

		public override string ToString() {
			return string.Format("UtcDateTime({0:O})", Value);
		}

		public static bool operator <(UtcDateTime x, UtcDateTime y) {
			return x.Value < y.Value;
		}
		public static bool operator <=(UtcDateTime x, UtcDateTime y) {
			return x.Value <= y.Value;
		}
		public static bool operator >(UtcDateTime x, UtcDateTime y) {
			return x.Value > y.Value;
		}
		public static bool operator >=(UtcDateTime x, UtcDateTime y) {
			return x.Value >= y.Value;
		}
		public static bool operator ==(UtcDateTime x, UtcDateTime y) {
			return x.Value == y.Value;
		}
		public static bool operator !=(UtcDateTime x, UtcDateTime y) {
			return x.Value != y.Value;
		}
		public static UtcDateTime operator +(UtcDateTime x, TimeSpan d) {
			return new UtcDateTime(x.Value + d);
		}
		public static UtcDateTime operator -(UtcDateTime x, TimeSpan d) {
			return new UtcDateTime(x.Value - d);
		}

		public TimeSpan Subtract(UtcDateTime dateTime) {
			return Value.Subtract(dateTime.Value);
		}

		public override bool Equals(object obj) {
			if (obj is UtcDateTime) return ((UtcDateTime) obj).Value == Value;
			return false;
		}

		public int CompareTo(object obj) {
			return Value.CompareTo(((UtcDateTime) obj).Value);
		}

		public override int GetHashCode() {
			return Value.GetHashCode();
		}
	}

	public class DefaultDateTimeProvider : IDateTimeProvider {
		private DefaultDateTimeProvider() { }

		/// <summary>
		/// A single shared instance, since the constructor is private.
		/// </summary>
		public static readonly DefaultDateTimeProvider Instance = new DefaultDateTimeProvider();

		public DateTime Now { get { return DateTime.Now; } }

		public DateTime UtcNow { get { return DateTime.UtcNow; } }

		public TimeZoneInfo LocalTimeZone { get { return TimeZoneInfo.Local; } }
	}

	/// <summary>
	/// Implements an underlying time source for DateTime calls
	///
	/// Time source is swappable and defaults to the normal
	/// DateTime.Now.
	/// </summary>
	public static class DateTimeProvider {
		/// <summary>
		/// One process-wide setting with no synchronization. SetProvider affects every caller on
		/// every thread.
		/// </summary>
		private static IDateTimeProvider provider = DefaultDateTimeProvider.Instance;

		/// <summary>
		/// Set an alternative provider.
		/// Provider is expected to behave as a single static class, with
		/// mutable internal state as desired that is changed through external
		/// APIs.
		/// </summary>
		/// <param name="alternateProvider"></param>
		public static void SetProvider(IDateTimeProvider alternateProvider) {
			provider = alternateProvider;
		}

		/// <summary>
		/// Go back to default, real-time, provider.
		/// </summary>
		public static void UseDefault() {
			provider = DefaultDateTimeProvider.Instance;
		}

		/// <summary>
		/// Retrieve current time from provider as Local time
		/// </summary>
		public static DateTime Now {
			get { return provider.Now; }
		}

		/// <summary>
		/// Retrieve current time from provider as Universal time
		/// </summary>
		public static DateTime UtcNow {
			get { return provider.UtcNow; }
		}

		/// <summary>
		/// Convenience method to get current local TZ info.
		/// </summary>
		public static TimeZoneInfo LocalTimeZone {
			get { return provider.LocalTimeZone; }
		}
	}
}
