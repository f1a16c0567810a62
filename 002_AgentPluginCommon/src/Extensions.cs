using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Newtonsoft.Json.Linq;
using System;

namespace AgentPluginCommon {
	public static class Extensions {
		/// <summary>
		/// Floor time to next interval, formatted as a string.  Default interval is 15 minutes, per Cydetro.
		/// </summary>
		public static string TimeGroupString(this DateTime dateTime) {
			// Invariant culture keeps "/" and ":" literal, and seconds are always written as "00".
			// For example, 14:07:42 gives "14:00:00".
			return TimeGroup(dateTime).ToString("MM/dd/yyyy HH:mm:00", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Floor time to next 15 minutes interval.  15 was Cydetro' time log interval.
		/// </summary>
		public static DateTime TimeGroup(this DateTime dateTime) {
			return TimeGroup(dateTime, 15);
		}

		public static DateTime TimeGroup(this DateTime dateTime, int interval) {
			var dt = dateTime.Date;
			// Floors the minutes since midnight. For example, 14:37:59 with interval 15 gives 877
			// / 15 = 58, and 58 × 15 = 870, which is 14:30. An interval of zero throws
			// DivideByZeroException. Groups restart at midnight even if the interval does not
			// divide a day. Kind is preserved.
			return dt.AddMinutes(interval * ((int)(dateTime.Subtract(dt).TotalMinutes) / interval));
		}

		/// <summary>
		/// Convenience method to mark a time as being of Local kind.
		/// </summary>
		/// <param name="dateTime"></param>
		/// <returns></returns>
		public static DateTime AsLocalKind(this DateTime dateTime) {
			return DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
		}

		/// <summary>
		/// Convenience method to mark a time as being of Utc kind, such as
		/// when deserialization causes an erroneous kind.
		/// </summary>
		/// <param name="dateTime"></param>
		/// <returns></returns>
		public static DateTime AsUtcKind(this DateTime dateTime) {
			return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
		}

		/// <summary>
		/// Return value of column from a data record, substituting DBNull with the default value.
		/// </summary>
		public static T GetSafeResult<T>(this IDataRecord rdr, string columnName) {
			return GetSafeResult(rdr, columnName, default(T));
		}

		public static T GetSafeResult<T>(this IDataRecord rdr, string columnName, T defaultValue) {
			var r = rdr[columnName];
			// DBNull returns the default without attempting any conversion.
			if (DBNull.Value.Equals(r)) return defaultValue;
			if (r is T) return (T)r;
			// A value of another type is converted through JSON, for example a decimal column read
			// as double. Incompatible values throw from ToObject.
			return JToken.FromObject(r).ToObject<T>();
		}

		/// <summary>
		/// Return value of column from a data record, substituting DBNull with the default value.
		/// </summary>
		public static T GetSafeResult<T>(this IDataRecord rdr, int index) {
			return GetSafeResult(rdr, index, default(T));
		}

		public static T GetSafeResult<T>(this IDataRecord rdr, int index, T defaultValue) {
			if (rdr.IsDBNull(index)) return defaultValue;
			var r = rdr.GetValue(index);
			if (r is T) return (T)r;
			return JToken.FromObject(r).ToObject<T>();
		}

		/// <summary>
		/// Return true if this object is an IEnumerable, that is it can be enumerated
		/// multiple times, unlike an IEnumerator.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static bool IsEnumerableType(this Type type) {
			// Matches the non-generic IEnumerable by name, so string and every generic collection
			// also count.
			return type.GetInterface("IEnumerable") != null;
		}

		/// <summary>
		/// Compares an enumerable's elements for equality to atarget enumerable.
		/// </summary>
		public static bool SetEquals<T>(this IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer) {
			// Order and duplicates are ignored, so {1, 1, 2} equals {2, 1}. A null comparer uses
			// default equality.
			var aSet = new HashSet<T>(second, comparer ?? EqualityComparer<T>.Default);
			return aSet.SetEquals(first);
		}

		/// <summary>
		/// Method to encapculate adding a parameter, setting its value and adding it to the collection.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameterName"></param>
		/// <param name="value"></param>
		public static void AddParameterWithValue(this IDbCommand command, string parameterName, object value) {
			var parameter = command.CreateParameter();
			parameter.ParameterName = parameterName;
			parameter.Value = value;
			// The name is used exactly as given, so any provider-specific prefix must already be
			// included.
			command.Parameters.Add(parameter);
		}
	}
}
