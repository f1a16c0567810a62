/*
 * Static helpers for the agent plug-ins: cached registry settings and credentials, a data reader
 * written out as a gzip-compressed JSON temp file, gzip compression and retried blob upload, proxy
 * settings from environment variables, JSON and HTML escaping, date min/max, rounding and
 * time-zone conversion, caller-ID parsing, and the splitting of a time span into per-day or
 * per-bucket intervals. Registry values pass through GetRegistryString, whose locked cache feeds
 * the endpoint, agent id, storage URL and credential members. A query goes from the connection
 * overload of GetJSONDataFile into the reader overload. An upload goes from CompressAndUploadBlob
 * through CompressStream and CopyStream into UploadBlob.
 */
#pragma warning disable 0168, 1591

using AgentCommon;
using AgentPluginCommon.DataObjects;
using AzureRest;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Data.SqlClient;

namespace AgentPluginCommon.Utilities
{
    public static class Util
    {
        /// <summary>
        /// Seconds in a day; the full length given to each middle day in EventToDetailIntervals.
        /// </summary>
        private const int dayInterval = 86400;
        public static readonly CultureInfo invc = CultureInfo.InvariantCulture;

        private static CultureInfo invariantCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Every registry read goes through this provider: GetRegistryDword reads it directly, the
        /// string getters through the cache below.
        /// </summary>
        private static IRegistryProvider registryProvider = new RealRegistryProvider();

        /// <summary>
        /// Keyed by registry value name and guarded by locking the dictionary itself, so concurrent
        /// callers can share it.
        /// </summary>
        private static Dictionary<string, string> registryCache = new Dictionary<string, string>();

        /// <summary>
        /// Reads each name from the registry once and serves later calls from the cache. A missing
        /// value is cached as null too, so a value added to the registry afterwards is not seen by
        /// this method. A value that is not a string makes the cast throw.
        /// </summary>
        public static string GetRegistryString(string valueName)
        {
            string str;

            lock (registryCache)
            {
                if (!registryCache.TryGetValue(valueName, out str))
                {
                    str = (string)registryProvider.GetValue(valueName);
                    registryCache[valueName] = str;
                }
            }

            return str;
        }

        /// <summary>
        /// Not cached, so each call reads the registry; Convert.ToInt32 converts whatever object
        /// the provider returns, and null comes back only when the value is absent.
        /// </summary>
        public static int? GetRegistryDword(string valueName)
        {
            object val = registryProvider.GetValue(valueName);

            if (val != null)
            {
                return Convert.ToInt32(val);
            }

            return null;
        }

        private static string _credentials;
        /// <summary>
        /// Builds "username:password" on the first call and keeps it; a missing registry value
        /// formats as empty, so a missing password gives "name:".
        /// </summary>
        public static string GetCredentials()
        {
            return _credentials ?? (_credentials = string.Format(invariantCulture, "{0}:{1}", GetRegistryString("username"), GetRegistryString("password")));
        }

        public static string RESTEndpoint
        {
            get
            {
                return GetRegistryString("RESTEndpoint") ?? "https://webapp.agent-service.example/REST";
            }
        }

        private static string _agentGuid;

        public static string AgentGuid
        {
            get
            {
                // Kept only once the read is non-null; a null result is looked up again on the
                // next call, though the registry cache then returns the same null.
                return _agentGuid ?? (_agentGuid = GetRegistryString("AgentGuid"));
            }
        }

        private static Dictionary<string, int> FileRecordCounts = new Dictionary<string, int>();

        /// <summary>
        /// Streams every row of the reader into a gzip-compressed UTF-8 temp file shaped as
        /// {"columns": [names], "data": [[row values], ...]} and returns the file path. Values are
        /// written by column position, so each data array lines up with the columns array. The
        /// reader ends up past its last row and is not disposed here.
        /// </summary>
        public static string GetJSONDataFile(IDataReader rdr)
        {
            string tempFile = Path.GetTempFileName();
            int recordCount = 0;

            // Disposing the writer closes the gzip stream, which writes its footer, and then
            // closes the temp file.
            using (var stm = new StreamWriter(new GZipStream(File.OpenWrite(tempFile), CompressionMode.Compress), Encoding.UTF8))
            {
                stm.Write("{\"columns\": [");

                for (int i = 0; i < rdr.FieldCount; ++i)
                {
                    if (i > 0)
                    {
                        stm.Write(",");
                    }
                    stm.Write("\"" + JsonEscapeString(rdr.GetName(i)) + "\"");
                }

                stm.Write("], \"data\": [");

                while (rdr.Read())
                {
                    // Post-increment: the first row sees 0 and gets no leading comma, every later
                    // row gets one, and recordCount ends equal to the number of rows.
                    if (recordCount++ > 0)
                    {
                        stm.Write(",");
                    }

                    stm.Write("[");

                    for (int i = 0; i < rdr.FieldCount; ++i)
                    {
                        if (i > 0)
                        {
                            stm.Write(",");
                        }

                        var val = rdr.GetValue(i);
                        // Convert.GetTypeCode gives DBNull for a database null and Empty for a
                        // null reference; both are written as JSON null below.
                        var vcode = Convert.GetTypeCode(val);

                        // Handle all numeric types
                        if ((vcode >= TypeCode.SByte && vcode <= TypeCode.UInt64) || vcode == TypeCode.Single || vcode == TypeCode.Double || vcode == TypeCode.Decimal)
                        {
                            // Invariant culture keeps a dot as the decimal separator, so 1.5m is
                            // written 1.5 and not 1,5, and numbers stay unquoted.
                            stm.Write(Convert.ToString(val, invc));
                        }
                        else if (vcode == TypeCode.Empty || vcode == TypeCode.DBNull)
                        {
                            stm.Write("null");
                        }
                        else if (vcode == TypeCode.Boolean)
                        {
                            stm.Write((bool)val ? "true" : "false");
                        }
                        else if (vcode == TypeCode.Char)
                        {
                            stm.Write("\"" + JsonEscapeString(((char)val).ToString()) + "\"");
                        }
                        else if (vcode == TypeCode.String)
                        {
                            stm.Write("\"" + JsonEscapeString((string)val) + "\""); // Null handling is taken care by DBnull conversion
                        }
                        else if (vcode == TypeCode.DateTime)
                        {
                            // ISO 8601 round-trip format with seven fractional digits; a zone
                            // suffix appears only when the value's Kind is Utc or Local.
                            stm.Write("\"" + ((DateTime)val).ToString("o", invc) + "\"");
                        }
                        else
                        {
                            // Any other type, such as a Guid, is written as its invariant string,
                            // quoted and escaped.
                            stm.Write("\"" + JsonEscapeString(Convert.ToString(val, invc)) + "\"");
                        }
                    }

                    stm.Write("]");
                }

                stm.Write("]}");
                stm.Flush();
            }

            // Recorded only after the stream is closed, so the count matches a finished file. Several
            // plug-ins may write files at once, so the shared dictionary is locked.
            lock (FileRecordCounts) FileRecordCounts[tempFile] = recordCount;

            return tempFile;
        }

        public static void CancelOperation(object state)
        {
        }

        public static IDisposable CancelAfter(IDbConnection conn, TimeSpan timeSpan)
        {
            // One-shot timer: a period of -1 ms fires the callback once with the connection as its
            // state, and disposing the returned timer stops it if it has not fired yet.
            return new Timer(CancelOperation, conn, timeSpan, TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Extension entry point: runs the query on an open connection and hands its reader to the
        /// overload above, returning the temp file path. timeRemaining is in seconds and sets both
        /// the command timeout and the CancelAfter timer, which is disposed when the method
        /// returns.
        /// </summary>
        public static string GetJSONDataFile(this IDbConnection conn, string query, int timeRemaining)
        {
            using (CancelAfter(conn, TimeSpan.FromSeconds(timeRemaining)))
            {
                // Applies only to a SqlConnection and a query that starts with the exact,
                // case-sensitive text "EXPLAIN " including the space; "explain ..." runs
                // unchanged.
                if (IsSqlServer(conn) && IsExplain(query))
                {
                    query = EnableQueryPlan(conn, query);
                }

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.CommandTimeout = timeRemaining;

                    using (var reader = cmd.ExecuteReader())
                    {
                        return Util.GetJSONDataFile(reader);
                    }
                }
            }
        }

        private static bool IsSqlServer(IDbConnection conn)
        {
            return conn is SqlConnection;
        }

        private static bool IsExplain(string query)
        {
            return query.StartsWith("EXPLAIN ");
        }

        /// <summary>
        /// Turns on SHOWPLAN_ALL for the connection's session, so the next statement returns its
        /// estimated plan as rows and is not run. The setting stays on for later commands on the
        /// same connection. Substring(8) drops the eight-character "EXPLAIN " prefix, so "EXPLAIN
        /// SELECT 1" becomes "SELECT 1".
        /// </summary>
        private static string EnableQueryPlan(IDbConnection conn, string query)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SET SHOWPLAN_ALL ON";
                cmd.ExecuteNonQuery();
            }
            return query.Substring(8);
        }

        /// <summary>
        /// Copies in 128 KiB chunks until Read returns 0, which marks end of stream. Short reads
        /// are handled because only len bytes are written each time. Neither stream is closed or
        /// rewound.
        /// </summary>
        public static void CopyStream(Stream instream, Stream outstream)
        {
            int chunksize = 128 * 1024;
            byte[] chunk = new byte[chunksize];
            while (true)
            {
                var len = instream.Read(chunk, 0, chunksize);
                if (len == 0) break;
                outstream.Write(chunk, 0, len);
            }
            outstream.Flush();
        }

        public static void CompressStream(Stream instream, Stream outstream)
        {
            // leaveOpen is true, so disposing the GZipStream writes the final block and footer
            // into outstream without closing it, and the caller can then rewind and read
            // outstream.
            using (var gzoutstream = new GZipStream(outstream, CompressionMode.Compress, true))
            {
                CopyStream(instream, gzoutstream);
            }
        }

        /// <summary>
        /// Builds a proxy from ProxyUrl, or returns null when that variable is unset or empty.
        /// Credentials are attached when either ProxyUser or ProxyPassword is set, and a missing
        /// one becomes an empty string.
        /// </summary>
        public static IWebProxy GetProxy()
        {
            var pu = Environment.GetEnvironmentVariable("ProxyUrl");
            if (!string.IsNullOrEmpty(pu))
            {
                var proxy = new WebProxy(pu);
                var user = Environment.GetEnvironmentVariable("ProxyUser");
                var pw = Environment.GetEnvironmentVariable("ProxyPassword");
                if (!string.IsNullOrEmpty(user) || !string.IsNullOrEmpty(pw))
                {
                    proxy.Credentials = new NetworkCredential(user ?? "", pw ?? "");
                }
                return proxy;
            }
            return null;
        }

        private static string AgentDataSignature
        {
            get
            {
                return StorageAccessTokenUtil.GetSignature("AgentDataSignature", "agentdata");
            }
        }

        public static string CydetroStorageUrl
        {
            get
            {
                return GetRegistryString("CydetroStorageUrl") ?? "agentdatastorage.blob.core.windows.net";
            }
        }

        public static string CydetroStorageAccount
        {
            get
            {
                // The text before the first dot of the storage URL setting; a value with no dot
                // comes back whole.
                return CydetroStorageUrl.Split('.')[0];
            }
        }

        /// <summary>
        /// Compresses all of src into memory first, so UploadBlob gets a seekable stream whose
        /// Length is the compressed size. src is read from its current position.
        /// </summary>
        public static void CompressAndUploadBlob(ILog logger, Stream src, string blobPath, string contentType)
        {
            using (var compressed = new MemoryStream())
            {
                CompressStream(src, compressed);
                UploadBlob(logger, compressed, blobPath, contentType);
            }
        }

        public static void UploadBlob(ILog logger, Stream src, string blobPath, string contentType)
        {
            // Up to three attempts. On the first two, a WebException logs the full exception and
            // waits 3 s, then 6 s (3000 ms × attempt number). The third logs only the message and
            // rethrows. Any other exception type escapes at once with no retry.
            int tries = 1;
            while (true)
            {
                try
                {
                    // Rewinds before every attempt so a retry sends the stream from the start,
                    // which requires a seekable stream.
                    src.Position = 0;
                    var blobResource = new BlobResource(CydetroStorageAccount, AgentDataSignature, true);
                    blobResource.Proxy = Util.GetProxy();
                    // Streams over 32 MiB go through PutBlobBlocks and smaller ones through a
                    // single PutBlob. Either way the path is prefixed with agentdata/ and the
                    // call's return value is logged.
                    logger.Debug(src.Length > 1024 * 1024 * 32 ? blobResource.PutBlobBlocks("agentdata/" + blobPath, src, contentType) : blobResource.PutBlob("agentdata/" + blobPath, src, src.Length, contentType));
                    return;
                }
                catch (WebException e)
                {
                    if (tries < 3)
                    {
                        logger.Debug("Upload error on attempt " + tries.ToString() + ": " + e);
                        Thread.Sleep(3000 * tries);
                    }
                    else
                    {
                        logger.Debug("Upload error on attempt " + tries.ToString() + ": " + e.Message);
                        throw;
                    }
                }

                ++tries;
            }
        }

        public static string JsonEscapeString(string str)
        {
            //http://www.json.org/
            var esc = new StringBuilder();
            for (int i = 0; i < str.Length; ++i)
            {
                char c = str[i];
                esc.Append(c == '\\' ? "\\\\" :
                    c == '"' ? "\\\"" :
                    c == '\n' ? "\\n" :
                    c == '\r' ? "\\r" :
                    c == '\t' ? "\\t" :
                    char.IsControl(c) ? "\\u" + char.ConvertToUtf32(str,i).ToString("x4") :
                    c.ToString());
            }
            return esc.ToString();
        }

        /// <summary>
        /// The UtcDateTime and LocalDateTime overloads unwrap Value, compare as DateTime and wrap
        /// the earlier value; on a tie the second argument is returned because the test is strict.
        /// </summary>
        public static UtcDateTime MinDate(UtcDateTime a, UtcDateTime b)
        {
            return new UtcDateTime(MinDate(a.Value, b.Value));
        }

        public static LocalDateTime MinDate(LocalDateTime a, LocalDateTime b)
        {
            return new LocalDateTime(MinDate(a.Value, b.Value));
        }

        public static DateTime MinDate(DateTime a, DateTime b)
        {
            return a < b ? a : b;
        }

        public static UtcDateTime MaxDate(UtcDateTime a, UtcDateTime b)
        {
            return new UtcDateTime(MaxDate(a.Value, b.Value));
        }

        public static LocalDateTime MaxDate(LocalDateTime a, LocalDateTime b)
        {
            return new LocalDateTime(MaxDate(a.Value, b.Value));
        }

        public static DateTime MaxDate(DateTime a, DateTime b)
        {
            return a > b ? a : b;
        }

        /// <summary>
        /// With one value present that value is returned; with neither, DateTime.MinValue.
        /// </summary>
        public static DateTime MinDate(DateTime? a, DateTime? b)
        {
            if (a.HasValue && b.HasValue)
            {
                return MinDate(a.Value, b.Value);
            }
            if (a.HasValue)
            {
                return a.Value;
            }
            if (b.HasValue)
            {
                return b.Value;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Mirrors the nullable MinDate; with neither value present it returns DateTime.MaxValue.
        /// </summary>
        public static DateTime MaxDate(DateTime? a, DateTime? b)
        {
            if (a.HasValue && b.HasValue)
            {
                return MaxDate(a.Value, b.Value);
            }
            if (a.HasValue)
            {
                return a.Value;
            }
            if (b.HasValue)
            {
                return b.Value;
            }

            return DateTime.MaxValue;
        }

        /// <summary>
        /// Folds through the nullable overload from a DateTime.MaxValue seed, so null entries are
        /// skipped: (null, day 2, day 1) gives day 1. If every entry is null the seed MaxValue is
        /// returned; only an empty array gives MinValue.
        /// </summary>
        public static DateTime MinDate(params DateTime?[] dates)
        {
            if (dates.Any())
            {
                var min = DateTime.MaxValue;
                foreach (var date in dates)
                {
                    min = MinDate(min, date);
                }

                return min;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Same fold from a MinValue seed: all-null entries return MinValue, and an empty array
        /// returns MaxValue.
        /// </summary>
        public static DateTime MaxDate(params DateTime?[] dates)
        {
            if (dates.Any())
            {
                var max = DateTime.MinValue;
                foreach (var date in dates)
                {
                    max = MaxDate(max, date);
                }

                return max;
            }

            return DateTime.MaxValue;
        }

        /// <summary>
        /// Measured from the local clock, DateTime.Now.
        /// </summary>
        public static DateTime GetPreviousTime(TimeSpan time)
        {
            return GetPreviousTime(DateTime.Now, time);
        }

        /// <summary>
        /// Returns the latest moment at or before initialDate whose time of day equals time. With
        /// time 09:00, an initialDate of 08:00 gives 09:00 the day before, while 10:00 or exactly
        /// 09:00 gives 09:00 the same day. The result's Kind is Unspecified because it is built
        /// from date parts.
        /// </summary>
        public static DateTime GetPreviousTime(DateTime initialDate, TimeSpan time)
        {
            DateTime today = new DateTime(
                initialDate.Year,
                initialDate.Month,
                initialDate.Day).Add(time);

            DateTime yesterday = today.AddDays(-1);

            if (initialDate < today)
            {
                return yesterday;
            }
            return today;
        }

        /// <summary>
        /// Every predicate must pass, and checking stops at the first failure; a null or empty
        /// filter list passes everything.
        /// </summary>
        public static bool FiltersPass(this DataElement detail, IEnumerable<Predicate<DataElement>> filters)
        {
            if (filters == null) return true;
            foreach (var filter in filters)
            {
                if (!filter(detail)) return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the first dimension whose index equals filter.DimensionIndex and throws
        /// ArgumentException if none does. The result pairs the filter with that dimension and its
        /// plain condition text.
        /// </summary>
        public static FilterDefinition GetFilterDefinition(this DataDimensionFilter filter, Tuple<int, DataDimension>[] dims)
        {
            var tuple = dims.FirstOrDefault(d => d.Item1 == filter.DimensionIndex);
            if(tuple == null)
            {
                throw new ArgumentException("The specified filter is not a valid dimension", "dims");
            }
            return new FilterDefinition(filter, tuple.Item2, filter.FilterConditionPlain);
        }

        /// <summary>
        /// Linear scan: the first tuple with a matching index wins, and null is returned when none
        /// matches.
        /// </summary>
        public static DataFact GetFact(this Tuple<int, DataFact>[] facts, int factIndex)
        {
            foreach (var t in facts)
            {
                if (t.Item1 == factIndex) return t.Item2;
            }
            return null;
        }

        /// <summary>
        /// Drops minutes and smaller units: 10:45:30 becomes 10:00.
        /// </summary>
        public static DateTime RoundToHourFloor(this DateTime dt)
        {
            return dt.Date.AddHours(dt.TimeOfDay.Hours);
        }

        /// <summary>
        /// Always adds an hour to the floored hour, so an exact 10:00 also becomes 11:00, and 23:30
        /// rolls into 00:00 of the next day.
        /// </summary>
        public static DateTime RoundToHourCeil(this DateTime dt)
        {
            return dt.Date.AddHours(dt.TimeOfDay.Hours + 1);
        }

        /// <summary>
        /// Removes the sub-second ticks and keeps Kind.
        /// </summary>
        public static DateTime RoundToSecondFloor(this DateTime dt)
        {
            return dt.AddTicks(-(dt.Ticks % TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Ceiling to a multiple of d counted from tick zero: with d of 15 minutes, 10:07 becomes
        /// 10:15 and 10:15 stays. A zero d divides by zero. Kind is kept.
        /// </summary>
        public static DateTime RoundUp(this DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks, dt.Kind);
        }

        /// <summary>
        /// Floor counterpart: with d of 15 minutes, 10:07 and 10:14:59 both become 10:00.
        /// </summary>
        public static DateTime RoundDown(this DateTime dt, TimeSpan d)
        {
            return new DateTime(dt.Ticks / d.Ticks * d.Ticks, dt.Kind);
        }

        /// <summary>
        /// A null id means UTC; an id not found on the system makes FindSystemTimeZoneById throw.
        /// </summary>
        public static TimeZoneInfo GetTimeZoneInfo(string timeZone)
        {
            return timeZone == null ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(timeZone);
        }

        /// <summary>
        /// Null stays null; any other value is taken as UTC and moved into tzinfo. This overload is
        /// chosen only for a DateTime? argument.
        /// </summary>
        public static DateTime? ConvertDateTime(TimeZoneInfo tzinfo, DateTime? dateTime)
        {
            if (dateTime == null)
            {
                return null;
            }
            else
            {
                return TimeZoneInfo.ConvertTimeFromUtc(dateTime.Value, tzinfo);
            }
        }

        /// <summary>
        /// Treats any non-UTC value as wall-clock time in DateTimeProvider.LocalTimeZone, whatever
        /// its Kind, and converts it to UTC before moving it into tzinfo. SpecifyKind(Unspecified)
        /// stops a Local Kind from clashing with that source zone. UTC values skip the first step.
        /// </summary>
        public static DateTime ConvertDateTime(TimeZoneInfo tzinfo, DateTime dateTime)
        {
            if (dateTime.Kind != DateTimeKind.Utc)
            {
                dateTime = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), DateTimeProvider.LocalTimeZone);
            }

            return TimeZoneInfo.ConvertTimeFromUtc(dateTime, tzinfo);
        }

        public static string FormatDateTime(TimeZoneInfo tzinfo, DateTime? dateTime)
        {
            // If we get passed "null", then styleSheet.xsl will for whatever the reason show a pair of empty quotes.  Better to have no output instead.
            return dateTime == null ? string.Empty : ConvertDateTime(tzinfo, dateTime.Value).ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null passes through. SecurityElement.Escape encodes &amp;, &lt;, &gt;, quotes and
        /// apostrophes first, so the &lt;br/&gt; added for each newline afterwards stays unescaped.
        /// </summary>
        public static string HtmlEscape(string str)
        {
            if (str == null) return str;
            return SecurityElement.Escape(str).Replace("\n", "<br/>");
        }

        /// <summary>
        /// False for a null array, or if any time falls in a DST gap (invalid) or a repeated hour
        /// (ambiguous) of tzinfo; an empty array counts as valid.
        /// </summary>
        public static bool TimeIsValid(this TimeZoneInfo tzinfo, params DateTime[] dateTimes)
        {
            if (dateTimes == null) return false;

            foreach (var dateTime in dateTimes)
            {
                if (tzinfo.IsAmbiguousTime(dateTime) || tzinfo.IsInvalidTime(dateTime)) return false;
            }

            return true;
        }

        /// <summary>
        /// Inclusive at both ends.
        /// </summary>
        public static bool DateWithinRange(DateTime rangeStart, DateTime rangeEnd, DateTime date)
        {
            return rangeStart <= date && rangeEnd >= date;
        }

        /// <summary>
        /// Returns the area code for the prefixes matched below, or an empty string for null, empty
        /// or unmatched input; +1212... gives 212. The three-digit UK patterns are tested before
        /// the four-digit one because +44161... also matches ^\+441\d{3} and would otherwise give
        /// 1617 rather than 161.
        /// </summary>
        public static string GetAreaCode(string callerId)
        {
            var areaCode = String.Empty;

            if (!string.IsNullOrEmpty(callerId))
            {
                
                if (Regex.IsMatch(callerId, "^\\+1\\d{3}"))
                {
                    //This is the generic form for american country code +1 and three digit phone numbers
                    areaCode = callerId.Substring(2, 3);
                }
                else if (Regex.IsMatch(callerId, "^\\+61\\d{1}"))
                {
                    //ITU country code +61
                    areaCode = callerId.Substring(3, 1);
                }
                else if (Regex.IsMatch(callerId, "^\\+64\\d{2}"))
                {
                    //relies upon country code 64
                    areaCode = callerId.Substring(3, 2);
                }
                else if (Regex.IsMatch(callerId, "^\\+441\\d1"))
                {
                    //For United Kingdom, it is caused by complications with a geographic area caused by a geographic area and population density
                    areaCode = callerId.Substring(3, 3);
                }
                else if (Regex.IsMatch(callerId, "^\\+4411\\d"))
                {
                    //This is the case where the area ends up having a third length digit because of the population density
                    areaCode = callerId.Substring(3, 3);
                }
                else if (Regex.IsMatch(callerId, "^\\+441\\d{3}"))
                {
                    areaCode = callerId.Substring(3, 4);
                }
                else if (Regex.IsMatch(callerId, "^\\+442\\d{1}"))
                {
                    //Next set continues onto the non-legacy 04 or 044 dialing formats from British Telecom
                    areaCode = callerId.Substring(3, 2);
                }
            }
            return areaCode;
        }

        /// <summary>
        /// Picks the code length from the leading digits. +1 and +7 give one digit. The listed
        /// two-digit prefixes give three digits, e.g. +353... gives 353. Other prefixes starting
        /// 2–6, 8 or 9 give two, e.g. +44... gives 44. The three-digit list must stay ahead of the
        /// two-digit test, which would otherwise claim it. Input without a leading + gives an empty
        /// string.
        /// </summary>
        public static string GetCountryCode(string callerId)
        {
            var countryCode = String.Empty;

            if (!string.IsNullOrEmpty(callerId))
            {
                if (Regex.IsMatch(callerId, "^\\+[17]"))
                {
                    //Starts with country code 1
                    countryCode = callerId.Substring(1, 1);
                }
                else if (Regex.IsMatch(callerId, "^\\+(?:2[1234569]|3[578]|42|5[09]|6[789]|8[0578]|9[679])"))
                {
                    //goes off three digit country code
                    countryCode = callerId.Substring(1, 3);
                }
                else if (Regex.IsMatch(callerId, "^\\+[2345689]"))
                {
                    //Starts with country code 2345689
                    countryCode = callerId.Substring(1, 2);
                }
            }
            
            return countryCode;
        }

        /// <summary>
        /// Spaces, dashes or brackets make the whole pattern fail, so such input comes back
        /// unchanged; null is returned as null.
        /// </summary>
        public static string NormalizeCallerId(string callerId)
        {
            //If callerId is an empty string return the empty string immediately
            if (String.IsNullOrEmpty(callerId))
            {
                return callerId;
            }
            //Any number (no padding zero) that is optionally prefixed with a + and has between 8 and 15 digits is a valid caller id
            Regex rx = new Regex(@"^\+?[1-9][0-9]{7,14}$");
            //Check if callerId is valid and if + is missing from the front before returning the callerId with a + in the front.
            //If the callerId is already valid, then return the callerId as is.
            if(rx.IsMatch(callerId) && !callerId.StartsWith("+"))
            {
                return "+" + callerId;
            }
            else
            {
                return callerId;
            }
        }

        public static bool IsNullOrEmpty(Guid? guid)
        {
            return (guid == null || guid == Guid.Empty);
        }

        /// <summary>
        /// Detail mode splits by calendar day in timezone and ignores interval. Summary mode splits
        /// into interval-second buckets and ignores timezone.
        /// </summary>
        public static List<Interval> EventToIntervals(DateTime start, DateTime end, TimeZoneInfo timezone, int interval, bool isDetail)
        {
            if (isDetail)
            {
                return EventToDetailIntervals(start, end, timezone);
            }
            else
            {
                return EventToSummaryIntervals(start, end, interval);
            }
        }

        /// <summary>
        /// Splits the span from start to end into one Interval per calendar day of timezone, each
        /// holding its start and its length in seconds. With timezone and the local zone both UTC,
        /// start 22:00 on day 1 and end 03:00 on day 3 give (22:00 d1, 7200), (00:00 d2, 86400) and
        /// (00:00 d3, 10800).
        /// </summary>
        public static List<Interval> EventToDetailIntervals(DateTime start, DateTime end, TimeZoneInfo timezone)
        {
            var intervalList = new List<Interval>();

            // An ambiguous or invalid start in timezone or in the local zone gives an empty list;
            // end is not checked.
            if (!TimeIsValid(timezone, start) ||
                !TimeIsValid(DateTimeProvider.LocalTimeZone, start))
            {
                return intervalList;
            }
            var startTimeDate = Util.ConvertDateTime(timezone, start).Date;
            var endTimeDate = Util.ConvertDateTime(timezone, end).Date;
            while (start < end)
            {
                var startTimeUnnormalized = Util.ConvertDateTime(timezone, start).Date;
                double calc = dayInterval;
                // Middle days keep the full 86400. An event within one day takes end − start, the
                // first day runs up to its midnight, and the last day runs from midnight to end.
                if (startTimeUnnormalized == startTimeDate && startTimeUnnormalized == endTimeDate)
                {
                    calc = end.Subtract(start).TotalSeconds;
                }
                else if (startTimeUnnormalized == startTimeDate)
                {
                    calc = dayInterval - Util.ConvertDateTime(timezone, start).TimeOfDay.TotalSeconds;
                }
                else if (startTimeUnnormalized == endTimeDate)
                {
                    calc = Util.ConvertDateTime(timezone, end).TimeOfDay.TotalSeconds;
                }

                // Stepping by the next midnight minus the converted start moves start, still in
                // its own frame, to the next midnight of timezone. Later pieces therefore begin on
                // day boundaries, and an end exactly at midnight stops the loop without an empty
                // piece.
                intervalList.Add(new Interval(start, calc));
                // adding Intervals to cover partition time above 1 day such as periods from netsuite
                start = start.Add(startTimeUnnormalized.AddDays(1).Subtract(Util.ConvertDateTime(timezone, start)));
            }
            return intervalList;
        }

        /// <summary>
        /// Buckets come from TimeGroup; each step adds interval seconds and groups again, and the
        /// bucket holding end is included. The first bucket gets interval minus start's offset into
        /// it: 900-second buckets with start 120 s in give 780. The last bucket gets end minus its
        /// bucket start, middle buckets get the full interval, and start and end in one bucket give
        /// end − start.
        /// </summary>
        public static List<Interval> EventToSummaryIntervals(DateTime start, DateTime end, int interval)
        {
            var intervalList = new List<Interval>();
            var startTime = start.TimeGroup();
            var endTime = end.TimeGroup();
            for (var cur = startTime; cur <= endTime; cur = cur.AddSeconds(interval).TimeGroup())
            {
                var calc = interval * 1.0;
                if (cur.TimeGroup() == startTime && cur.TimeGroup() == endTime)
                {
                    calc = end.Subtract(start).TotalSeconds;
                }
                else if (cur.TimeGroup() == startTime)
                {
                    calc = interval - start.Subtract(cur.TimeGroup()).TotalSeconds;
                }
                else if (cur.TimeGroup() == endTime)
                {
                    calc = end.Subtract(endTime).TotalSeconds;
                }

                intervalList.Add(new Interval(cur, calc));
            }
            return intervalList;
        }

        /// <summary>
        /// Lazily yields consecutive lists of size items, plus a final shorter list for any
        /// remainder: 5 items in chunks of 2 give [2, 2, 1]. An empty source yields nothing. Each
        /// chunk is a new list, so a consumer may keep earlier chunks.
        /// </summary>
        public static IEnumerable<List<T>> Chunked<T>(this IEnumerable<T> source, int size)
        {
            var list = new List<T>(size);

            foreach (var item in source)
            {
                list.Add(item);
                if (list.Count == size)
                {
                    yield return list;
                    list = new List<T>(size);
                }
            }

            if (list.Count > 0)
            {
                yield return list;
            }
        }
    }
}
