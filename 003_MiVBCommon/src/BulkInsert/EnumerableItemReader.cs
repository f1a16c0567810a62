/*
 * Exposes a sequence of items as a forward-only IDataReader with a single result set, so a
 * row-reading consumer can take objects directly. Each Read advances the enumerator once. Every
 * getter computes its value afresh from the current item through the extractor at the same index
 * as the column name. The sequence is enumerated lazily and only once, and Dispose releases the
 * enumerator.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace MiVBCommon.BulkInsert
{
    /// <summary>
    /// A forward-only reader over items, one row per item, whose columns are the mapper's in its
    /// order.
    /// </summary>
    class EnumerableItemReader<T> : IDataReader
    {
        private readonly IEnumerator<T> items;
        private readonly List<string> columnNames;
        private readonly List<Func<T, object>> extractors;
        /// <summary>
        /// Set only by Close; Read keeps working after it.
        /// </summary>
        private bool closed;

        public EnumerableItemReader(IEnumerable<T> items, ItemMapper<T> mapper)
        {
            this.items = items.GetEnumerator();
            columnNames = mapper.GetColumnNames();
            extractors = mapper.GetValueExtractors();
        }

        public int FieldCount => columnNames.Count;
        public int Depth => 0;
        public bool IsClosed => closed;
        /// <summary>
        /// Always -1, since this reader changes no rows.
        /// </summary>
        public int RecordsAffected => -1;
        public object this[int i] => GetValue(i);
        public object this[string name] => GetValue(GetOrdinal(name));

        /// <summary>
        /// Returns false on the first call for an empty sequence.
        /// </summary>
        public bool Read() => items.MoveNext();
        public bool NextResult() => false;
        public void Close() => closed = true;

        public void Dispose()
        {
            Close();
            items.Dispose();
        }

        public string GetName(int i) => columnNames[i];
        /// <summary>
        /// Case-sensitive first match; an unknown name gives -1, so this[name] then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int GetOrdinal(string name) => columnNames.IndexOf(name);

        /// <summary>
        /// Nulls go out as DBNull and enums as their underlying number, as the columns store them.
        /// </summary>
        public object GetValue(int i)
        {
            // The extractor runs on every call, so reading a column twice evaluates it twice.
            var value = extractors[i](items.Current);
            if (value == null)
                return DBNull.Value;
            // For example, an enum based on byte with value 2 comes out as the byte 2; values that
            // are not enums pass unchanged.
            return value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
        }

        public int GetValues(object[] values)
        {
            // Fills as many slots as both lengths allow: a 3-slot array with 5 columns gets the
            // first 3 values, and 3 is returned.
            var count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public bool IsDBNull(int i) => GetValue(i) == DBNull.Value;
        /// <summary>
        /// Taken from the current value, so a null gives DBNull's type rather than a column type.
        /// </summary>
        public Type GetFieldType(int i) => GetValue(i).GetType();
        public string GetDataTypeName(int i) => GetFieldType(i).Name;

        /// <summary>
        /// These are unboxing casts that need the exact type: GetInt64 on a boxed int throws
        /// InvalidCastException, while an int-based enum reads through GetInt32.
        /// </summary>
        public bool GetBoolean(int i) => (bool)GetValue(i);
        public byte GetByte(int i) => (byte)GetValue(i);
        public char GetChar(int i) => (char)GetValue(i);
        public DateTime GetDateTime(int i) => (DateTime)GetValue(i);
        public decimal GetDecimal(int i) => (decimal)GetValue(i);
        public double GetDouble(int i) => (double)GetValue(i);
        public float GetFloat(int i) => (float)GetValue(i);
        public Guid GetGuid(int i) => (Guid)GetValue(i);
        public short GetInt16(int i) => (short)GetValue(i);
        public int GetInt32(int i) => (int)GetValue(i);
        public long GetInt64(int i) => (long)GetValue(i);
        public string GetString(int i) => (string)GetValue(i);

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => CopyRange((byte[])GetValue(i), fieldOffset, buffer, bufferoffset, length);
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => CopyRange(GetString(i).ToCharArray(), fieldoffset, buffer, bufferoffset, length);

        private static long CopyRange<TItem>(TItem[] source, long offset, TItem[] buffer, int bufferOffset, int length)
        {
            // A null buffer returns the whole field length without copying.
            if (buffer == null)
                return source.Length;
            // Copies what remains after offset, up to length and never below zero: with 10 items,
            // offset 8 and length 5 it copies 2; an offset past the end copies none.
            var count = (int)Math.Max(0, Math.Min(length, source.Length - offset));
            Array.Copy(source, offset, buffer, bufferOffset, count);
            return count;
        }

        public IDataReader GetData(int i) => throw new NotSupportedException("Nested readers are not mapped.");
        public DataTable GetSchemaTable() => throw new NotSupportedException("The mapper holds no schema.");
    }
}
