/*
 * Translates EF6 migration operations into SQLite statements for three kinds only: table creation
 * with an optional primary key, index creation, and raw SQL passed through unchanged. Any other
 * operation yields no statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Core.Metadata.Edm;

namespace MiVBCommon.EntityFrameworkPatches
{
    class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        /// <summary>
        /// This is a lazy iterator, so statements are built only as the caller enumerates them, and
        /// the provider manifest token is never consulted.
        /// </summary>
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            foreach (var m in migrationOperations)
            {
                switch (m)
                {
                    case CreateTableOperation createTableOperation:
                        yield return new MigrationStatement
                        {
                            Sql = "CREATE TABLE " + Escape(createTableOperation.Name)
                                + " (" + string.Join(", ", createTableOperation.Columns.Select(MakeColumn)) + Constraints(createTableOperation) + ")"
                        };
                        break;
                    case CreateIndexOperation ciop:
                        yield return new MigrationStatement
                        {
                            Sql = "CREATE " + (ciop.IsUnique ? "UNIQUE " : "") + "INDEX " + Escape(ciop.Name) + " ON " + Escape(ciop.Table) + "(" + string.Join(", ", ciop.Columns.Select(Escape)) + ")"
                        };
                        break;
                    case SqlOperation sop:
                        yield return new MigrationStatement { Sql = sop.Sql };
                        break;
                }
            }
        }

        /// <summary>
        /// Drops only a leading "dbo." and wraps the rest in brackets, so dbo.CallEvents becomes
        /// [CallEvents], while other prefixes are kept.
        /// </summary>
        private static string Escape(string s)
        {
            if (s.StartsWith("dbo."))
                s = s.Substring(4);
            return "[" + s + "]";
        }

        /// <summary>
        /// Writes only the column name and type; nullability, defaults and identity settings on the
        /// ColumnModel are not emitted.
        /// </summary>
        private string MakeColumn(ColumnModel column)
        {
            return Escape(column.Name) + " " + TypeFor(column.Type);
        }

        /// <summary>
        /// The result is appended right after the column list, so it begins with a comma; with no
        /// primary key the table gets no constraint clause.
        /// </summary>
        private static string Constraints(CreateTableOperation cto)
        {
            if (cto.PrimaryKey != null)
                return ", PRIMARY KEY (" + string.Join(", ", cto.PrimaryKey.Columns.Select(Escape)) + ")";
            return "";
        }

        /// <summary>
        /// Int64 and the smaller signed integers all map to INTEGER. Any other kind, such as
        /// Boolean or Decimal, returns an empty string, which leaves the column without a declared
        /// type.
        /// </summary>
        private static string TypeFor(PrimitiveTypeKind type)
        {
            switch (type)
            {
                case PrimitiveTypeKind.String:
                    return "TEXT";
                case PrimitiveTypeKind.Double:
                case PrimitiveTypeKind.Single:
                    return "REAL";
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Int32:
                case PrimitiveTypeKind.Int64:
                    return "INTEGER";
                case PrimitiveTypeKind.DateTime:
                    return "DATETIME";
            }
            return "";
        }
    }
}
