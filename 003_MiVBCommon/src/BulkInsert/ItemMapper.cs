/*
 * Holds a table name and an ordered list of column-name and value-extractor pairs for type T.
 * Because it implements IEnumerable and has a public Add, instances can be filled with collection
 * initializers, as DataObjectMaps does. GetColumnNames and GetValueExtractors return parallel
 * lists in insertion order, and Loader.Insert pairs column i with reader value i.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MiVBCommon.BulkInsert
{
    class ItemMapper<T> : IEnumerable<MapEntry<T>>
    {
        private readonly List<MapEntry<T>> mappings = new List<MapEntry<T>>();

        public ItemMapper(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }

        /// <summary>
        /// Value-typed members such as a DateTime are boxed to object, so their lambda body arrives
        /// wrapped in a Convert node. A string member arrives as a bare member access. Any other
        /// body, such as c =&gt; c.A + c.B, throws, and a Convert whose operand is not a member
        /// access fails the cast.
        /// </summary>
        public void Add(Expression<Func<T, object>> property)
        {
            MemberExpression memberExp;
            if (property.Body.NodeType == ExpressionType.MemberAccess)
            {
                memberExp = (MemberExpression)property.Body;
            }
            else if (property.Body.NodeType == ExpressionType.Convert)
            {
                memberExp = (MemberExpression)((UnaryExpression)property.Body).Operand;
            }
            else
            {
                throw new ArgumentException($"Unsupported expression type '{property.Body.NodeType}'", nameof(property));
            }
            
            
            // The expression is compiled once here, not once per row, and only the last member's
            // name is kept.
            mappings.Add(new MapEntry<T>
            {
                ColumnName = memberExp.Member.Name,
                ValueExtractor = property.Compile()
            });
        }

        /// <summary>
        /// Use this overload when the value is not a single member access or the column name
        /// differs from the member name.
        /// </summary>
        public void Add(Func<T, object> valueExtractor, string columnName)
        {
            mappings.Add(new MapEntry<T>
            {
                ColumnName = columnName,
                ValueExtractor = valueExtractor
            });
        }

        /// <summary>
        /// ToList returns a fresh list, so callers that modify it leave the mappings unchanged.
        /// </summary>
        public List<Func<T, object>> GetValueExtractors()
        {
            return mappings.Select(m => m.ValueExtractor).ToList();
        }

        public List<string> GetColumnNames()
        {
            return mappings.Select(m => m.ColumnName).ToList();
        }

        public IEnumerator<MapEntry<T>> GetEnumerator()
        {
            return mappings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
