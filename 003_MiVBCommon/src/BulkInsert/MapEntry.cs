/*
 * Pairs a destination column name with its value-extracting function.
 */
using System;

namespace MiVBCommon.BulkInsert
{
    class MapEntry<T>
    {
        public string ColumnName;
        public Func<T, object> ValueExtractor;
    }
}
