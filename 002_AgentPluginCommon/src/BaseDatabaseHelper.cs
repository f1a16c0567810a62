using System;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace AgentPluginCommon
{
    /// <summary>
    /// Base class for Helper implementations that interact with a SQL vendor.
    /// This class has functionality common to most vendor-specific implementations.
    /// </summary>
    public abstract class BaseDatabaseHelper
    {
        /// <summary>
        /// A Regex that recognizes a SQLite connection string pointing to a local file
        /// </summary>
        protected static readonly Regex SqliteRegex = new Regex(@"^Data Source=[a-zA-Z]:\\");

        /// <summary>
        /// flag set if connection is SQLite in this case. This can be used by the default
        /// implementations of several functions
        /// </summary>
        protected readonly bool isSqlite;

        /// <summary>
        /// connection info used to create vendor-specific connections.
        /// </summary>
        protected readonly string connectionInfo;

        /// <summary>
        /// Creates a SQLite connection. The connection info is a plugin-specific string
        /// (provided in both HttpRequest and TrapRequest objects) which contains
        /// information useful for obtaining a DbConnection.
        /// </summary>
        /// <returns>a SQLite DbConnection</returns>
        protected abstract DbConnection CreateSQLiteConnection();

        /// <summary>
        /// Creates a connection. The connection info is a plugin-specific string
        /// (provided in both HttpRequest and TrapRequest objects) which contains
        /// information useful for obtaining a DbConnection.
        /// </summary>
        /// <returns>a vendor-specific DbConnection</returns>
        protected abstract DbConnection CreateConnection();

        /// <summary>
        /// Create a new Base Helper class
        /// </summary>
        /// <param name="connection">The connection string</param>
        protected BaseDatabaseHelper(string connection)
        {
            // Decided once here from the connection text: only a string starting "Data Source="
            // plus a drive letter path, such as C:\, counts as SQLite.
            this.isSqlite = SqliteRegex.IsMatch(connection);
            this.connectionInfo = connection;
        }

        /// <summary>
        /// Creates a DbConnection: a SQLite connection if the connection info
        /// names a SQLite file, otherwise a vendor-specific connection.
        /// </summary>
        /// <returns>a Connection if one is to be had, or null if not. Caller should check for null return</returns>
        public DbConnection CreateDbConnection()
        {
            if (isSqlite)
            {
                return this.CreateSQLiteConnection();
            }

            return this.CreateConnection();
        }

        /// <summary>
        /// Matches T-SQL minute bucketing, such as DATEADD(minute, DATEDIFF(minute, 0, t) / 15 *
        /// 15, 0).
        /// </summary>
        private static readonly Regex sqlDateRoundTranslation = new Regex(@"DATEADD\(minute, DATEDIFF\(minute, 0, ([^\)]+)\) / (\d+) \* (\d+), 0\)");
        private static readonly Regex sqlDateAddTranslation = new Regex(@"DATEADD\((\w+), ([^,]+), ([^\)]+)\)");
        private static readonly Regex sqlTopTranslation = new Regex(@"^SELECT TOP (\d+) ", RegexOptions.IgnoreCase);
        private static readonly Regex sqlWithTranslation = new Regex(@"\bWITH \(INDEX = \w+\)", RegexOptions.IgnoreCase);
        private static readonly Regex sqlAddSecondsTranslation = new Regex(@"AddSeconds\(([^,]+), ([^\)]+)\)");

        /// <summary>
        /// If this.isSqlite is true, translates from Transact-SQL to the SQLite dialect.
        /// </summary>
        /// <param name="sql">Transact-SQL</param>
        /// <returns>SQLite SQL</returns>
        public string TranslateSql(string sql)
        {
            if (isSqlite)
            {
                // Rounding must be translated before the general DATEADD rule, which would
                // otherwise match part of it.
                sql = sqlDateRoundTranslation.Replace(sql, match =>
                {
                    var mult = int.Parse(match.Groups[2].Value);
                    // Rounding only works when the divisor equals the multiplier; any other pair
                    // is rejected rather than translated wrongly.
                    if (mult != int.Parse(match.Groups[3].Value))
                    {
                        throw new FormatException("must divide then multiply by same number in order to round");
                    }

                    // Minutes become seconds on unix time: 15 becomes datetime(strftime('%s', t) /
                    // 900 * 900, 'unixepoch').
                    return string.Format("datetime(strftime('%s', {0}) / {1} * {1}, 'unixepoch')", match.Groups[1].Value, mult * 60);
                });

                sql = sqlDateAddTranslation.Replace(sql, match =>
                {
                    int deltaValue;
                    if (int.TryParse(match.Groups[2].Value, out deltaValue))
                    {
                        // A literal delta becomes a SQLite modifier, so DATEADD(hour, -2, t)
                        // becomes datetime(t, '-2 hour'). A negative number already carries its
                        // sign.
                        return string.Format("datetime({0}, '{1}{2} {3}')", match.Groups[3].Value, deltaValue < 0 ? "" : "+", deltaValue, match.Groups[1].Value);
                    }

                    // A delta that is not a literal is concatenated at runtime; a negative value
                    // carries its sign and a positive one needs none.
                    return string.Format("datetime({0}, {1} || ' {2}')", match.Groups[3].Value, match.Groups[2].Value, match.Groups[1].Value);
                });

                sql = sqlAddSecondsTranslation.Replace(sql, match =>
                {
                    return string.Format("({0} + {1})", match.Groups[1], match.Groups[2]);
                });

                // TOP must lead the statement; LIMIT is appended to the very end of the text.
                sql = TranslateTop(sql);

                // SQLite has no index hints, so they are removed.
                sql = sqlWithTranslation.Replace(sql, match => string.Empty);
            }

            return sql;
        }

        private static string TranslateTop(string sql)
        {
            //translate "SELECT TOP n" to "SELECT ... LIMIT n"
            string limit = null;
            sql = sqlTopTranslation.Replace(sql, m =>
            {
                limit = m.Groups[1].Value;
                return "SELECT ";
            });

            if (limit != null)
            {
                sql += " LIMIT " + limit;
            }

            return sql;
        }


        /// <summary>
        /// This function checks if a column exists in a table or not
        /// </summary>
        /// <param name="database">the data base name</param>
        /// <param name="tableName">the table name</param>
        /// <param name="columnName">the column name</param>
        /// <returns>bool indiciating if the column is there or not</returns>
        public bool HasColumn(string database, string tableName, string columnName)
        {
            if (this.isSqlite)
            {
                return HasColumnSQLite(database, tableName, columnName);
            }
            
            // Other vendors are queried through INFORMATION_SCHEMA, limited to the dbo schema.
            using (var conn = CreateDbConnection())
            {
                var sql = "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_CATALOG = @database AND TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @tableName AND COLUMN_NAME = @columnName";
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    AddParameter(cmd, "@database", database);
                    AddParameter(cmd, "@tableName", tableName);
                    AddParameter(cmd, "@columnName", columnName);
                    // Any returned row means the column exists.
                    return cmd.ExecuteScalar() != null;
                }
            }
        }

        private static void AddParameter(DbCommand cmd, string name, string value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            // ADO.NET needs DBNull rather than null for a null parameter value.
            parameter.Value = (object)value ?? DBNull.Value;
            cmd.Parameters.Add(parameter);
        }

        private bool HasColumnSQLite(string database, string tableName, string columnName)
        {
            using (var conn = CreateDbConnection())
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA \"" + (database ?? "").Replace("\"", "\"\"") + "\".table_info('" + (tableName ?? "").Replace("'", "''") + "')";
                    using (var reader = cmd.ExecuteReader())
                    {
                        var nameOrdinal = reader.GetOrdinal("name");
                        while (reader.Read())
                        {
                            // The match is ordinal and case-sensitive, while SQLite column names
                            // themselves ignore case.
                            if (reader.GetString(nameOrdinal) == columnName)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
