/*
 * Reads every row of a named view from a remote management client and returns the rows as a JSON
 * array of objects keyed by field name. Get first fetches the view's field metadata, cached per
 * view id for the object's lifetime. It turns that metadata into a map from field name to a value
 * converter: enum fields swap numeric ids for names, and other fields pass the string through. It
 * then pages with getFirstTuple and getNextTuple, sending each row back as the marker for the
 * next. Initialize supplies the session id that every remote call sends; until then it is zero.
 */
using AgentCommon;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace MiVBCommon.ConfigData.MiXML
{
    /// <summary>
    /// IManagementAccess - Management Access methods
    /// </summary>
    public class ManagementAccess : IManagementAccess, IDisposable
    {
        private readonly ILog logger;
        private int sessionId;
        private ma client;
        /// <summary>
        /// Contains field type metadata keyed by the view UUID.
        /// </summary>
        private readonly ConcurrentDictionary<string, ViewDesc> metadataCache = new ConcurrentDictionary<string, ViewDesc>();

        public ManagementAccess(string mixmlServiceUrl, ILog logger)
        {
            this.logger = logger;
            client = new ma { Url = mixmlServiceUrl };
        }

        public void Initialize(int sessionId)
        {
            this.sessionId = sessionId;
        }
        public JArray Get(string viewId)
        {
            logger?.Debug("Requesting data for view " + viewId);
            // Built before any row is requested, so a metadata failure throws before data is
            // fetched; the metadata is fetched once per viewId and reused.
            var columnMap = BuildColumnMap(viewId);
            var response = client.getFirstTuple(sessionId, viewId);
            // Record-not-found returns here without throwing, so an empty view skips the loop and
            // yields an empty array.
            ThrowIfError(response);
            var result = new JArray();
            // The loop ends at the first result other than success; past the last row that is
            // record-not-found, which ends the view quietly, and any other result throws.
            while (response.result == Result.MimaRCSuccess)
            {
                var row = new JObject();
                foreach (Field column in response.tuple)
                {
                    // Fields absent from the metadata keep their raw string value.
                    if (columnMap.TryGetValue(column.fieldName, out ColumnMapEntry entry))
                    {
                        row[column.fieldName] = entry.valueMapper(column.value);
                    }
                    else
                    {
                        // Default is not to convert
                        row[column.fieldName] = column.value;
                    }
                }
                result.Add(row);
                // The marker is the whole current row as name/value pairs, which tells the server
                // where to continue.
                response = client.getNextTuple(sessionId, viewId, NextMarker(response.tuple));
                // Record-not-found is filtered here so the normal end of paging ends the loop
                // without the warning ThrowIfError would log.
                if (response.result != Result.MimaRCRecordNotFound) ThrowIfError(response);
            }
            return result;
        }
        public ViewDesc GetMetadata(string viewId)
        {
            logger?.Debug("Requesting metadata for view " + viewId);
            var response = client.getMetaData(sessionId, viewId);
            ThrowIfError(response);
            return response.viewDesc;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                client = null;
                sessionId = 0;
                logger?.Debug("Disposing MiXML Management Access instance");
            }
        }
        private void ThrowIfError(CmdResponse response)
        {
            // The message is built before the switch so the warning and the exception carry the
            // same text.
            var errorMessage = $"Result: {response.result}, Message: {response.errorString}";
            switch (response.result)
            {
                case Result.MimaRCSuccess:
                    return;

                case Result.MimaRCRecordNotFound:
                    // Log, but don't throw to simplify situation where no tuple satisfying criteria are found.
                    logger?.Warn(errorMessage);
                    return;

                default:
                    throw new InvalidOperationException(errorMessage);
            }
        }

        /// <summary>
        /// Copies each returned field name and value into the input type that getNextTuple takes.
        /// </summary>
        private static FieldIn[] NextMarker(Field[] tuples)
        {
            return Array.ConvertAll(tuples, t => new FieldIn { fName = t.fieldName, fVal = t.value });
        }
        ~ManagementAccess()
        {
            // Dispose(false) does nothing, so finalization only drops the object.
            Dispose(false);
        }
        private Dictionary<string, ColumnMapEntry> BuildColumnMap(string viewId)
        {
            // If GetMetadata throws, nothing is cached and the next Get retries; concurrent first
            // calls for one view may each fetch, but only one result is kept.
            var fieldDescList = metadataCache.GetOrAdd(viewId, GetMetadata).fieldDescList;
            var map = new Dictionary<string, ColumnMapEntry>();
            foreach (var fieldDesc in fieldDescList)
            {
                var mapEntry = new ColumnMapEntry(fieldDesc);
                // When two descriptors share a name, the later one wins.
                map[mapEntry.fieldName] = mapEntry; // use indexer to quietly dedupe
            }
            return map;
        }

        // Store mapping for each column
        private sealed class ColumnMapEntry
        {
            public readonly string fieldName;
            public readonly Func<string, JToken> valueMapper;

            public ColumnMapEntry(FieldDesc fieldDesc)
            {
                // An enum descriptor takes precedence; otherwise the name comes from the first of
                // the six other descriptor kinds that is set.
                if (fieldDesc.enumFieldDesc != null)
                {
                    fieldName = fieldDesc.enumFieldDesc.fieldName;
                    valueMapper = MakeEnumMap(fieldDesc.enumFieldDesc);
                }
                else
                {
                    fieldName = fieldDesc.boolFieldDesc?.fieldName
                        ?? fieldDesc.intFieldDesc?.fieldName
                        ?? fieldDesc.pairFieldDesc?.fieldName
                        ?? fieldDesc.stringFieldDesc?.fieldName
                        ?? fieldDesc.unsignedIntFieldDesc?.fieldName
                        ?? fieldDesc.utf8FieldDesc?.fieldName;

                    valueMapper = Identity;
                }
            }
            private static JToken Identity(string value) => value;

            /// <summary>
            /// Example: an enumList holding id 3 with value "on" maps "3" to "on", while "7" or
            /// "abc" come back unchanged. Duplicate ids keep the last value.
            /// </summary>
            private static Func<string, JToken> MakeEnumMap(EnumFieldDesc fieldDesc)
            {
                var lookup = new Dictionary<int, string>();
                foreach (var item in fieldDesc.enumList)
                {
                    lookup[item.enumId] = item.value;
                }
                return value =>
                {
                    return int.TryParse(value, out int id) &&
                                lookup.TryGetValue(id, out string name)
                          ? (JToken) name
                          : (JToken) value;
                };
            }
        }
    }
}
