/*
 * Writes a sequence of items into the table described by an ItemMapper, using the DbContext's own
 * connection and its current transaction when one is open. On a SqlConnection, Load feeds the
 * items through an EnumerableItemReader into SqlBulkCopy, mapping each column to a destination
 * column of the same name. On any other connection, Insert writes the same rows with one command
 * per item.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;

namespace MiVBCommon.BulkInsert
{
    class Loader
    {
        private readonly DbContext context;

        public Loader(DbContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// A value of zero or less leaves SqlBulkCopy's default of 0, which sends every row in a
        /// single batch.
        /// </summary>
        public int BatchSize { get; set; }

        public void Load<T>(IEnumerable<T> items, ItemMapper<T> mapper, SqlBulkCopyOptions options = SqlBulkCopyOptions.Default)
        {
            // Bulk copy is SQL Server's; other stores get the same rows as INSERTs.
            if (!(context.Database.Connection is SqlConnection))
            {
                Insert(items, mapper);
                return;
            }

            var sqlConn = (SqlConnection)context.Database.Connection;
            // Passing the context's transaction makes the copy commit or roll back with the
            // context's other work. With no open transaction the value is null and the copy runs
            // on its own.
            var transaction = (SqlTransaction)context.Database.CurrentTransaction?.UnderlyingTransaction;

            using (var reader = new EnumerableItemReader<T>(items, mapper))
            using (var bulkCopy = new SqlBulkCopy(sqlConn, options, transaction))
            {
                // The timeout is in seconds: 300 replaces SqlBulkCopy's 30-second default.
                bulkCopy.BulkCopyTimeout = 300;
                bulkCopy.DestinationTableName = mapper.TableName;
                foreach (var columnName in mapper.GetColumnNames())
                {
                    // Mapping by name lets the mapper list a subset of the table's columns in any
                    // order.
                    bulkCopy.ColumnMappings.Add(columnName, columnName);
                }
                if (BatchSize > 0)
                    bulkCopy.BatchSize = BatchSize;
                bulkCopy.WriteToServer(reader);
            }
        }

        /// <summary>
        /// One parameterized INSERT per item on the context's connection, inside its current
        /// transaction when there is one.
        /// </summary>
        private void Insert<T>(IEnumerable<T> items, ItemMapper<T> mapper)
        {
            var columns = mapper.GetColumnNames();

            using (var reader = new EnumerableItemReader<T>(items, mapper))
            using (var command = context.Database.Connection.CreateCommand())
            {
                command.Transaction = context.Database.CurrentTransaction?.UnderlyingTransaction;
                // Table and column names are spliced in brackets from the mapper, and values go
                // through parameters named after the columns, for example @CallId.
                command.CommandText = "INSERT INTO [" + mapper.TableName + "] ([" + string.Join("], [", columns) + "]) VALUES (@" + string.Join(", @", columns) + ")";
                foreach (var column in columns)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@" + column;
                    command.Parameters.Add(parameter);
                }

                // The command and its parameters are built once; each row only swaps the parameter
                // values, matching reader column i to parameter i.
                while (reader.Read())
                {
                    for (int i = 0; i < columns.Count; i++)
                        command.Parameters[i].Value = reader.GetValue(i);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
